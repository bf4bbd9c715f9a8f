/*
 * Suppresses identical three-byte frames that arrive within a short window. IsRepeatedFrame first
 * prunes old entries and then looks for an entry with the same bytes. A match is consumed and
 * counts as a repeat only if the new timestamp is not past its expiry; a frame with no match is
 * stored for later frames to match.
 */
using System.Collections.Generic;
using Torverex.Base.Utils;

namespace A;

internal sealed class DaliRepeatedFrameDetector
{
	private sealed class Entry
	{
		private readonly uint data;

		private readonly long expireTimeoutInMicros;

		internal uint Data => data;

		internal long ExpireTimeoutInMicros => expireTimeoutInMicros;

		internal Entry(uint data, long expireTimeoutInMicros)
		{
			this.data = data;
			this.expireTimeoutInMicros = expireTimeoutInMicros;
		}
	}

	private readonly List<Entry> entries;

	internal DaliRepeatedFrameDetector()
	{
		entries = new List<Entry>();
	}

	internal bool IsRepeatedFrame(byte[] frame, long timestampInMicros)
	{
		RemoveExpiredEntries();
		// Packs the first three bytes little-endian, so [0x01, 0x02, 0x03] becomes 0x030201; a
		// frame shorter than three bytes throws.
		uint value = (uint)(frame[0] | (frame[1] << 8) | (frame[2] << 16));
		for (int i = 0; i < entries.Count; i++)
		{
			Entry entry = entries[i];
			if (entry != null && entry.Data == value)
			{
				// The match is removed whatever the result, so a third identical frame finds no
				// entry and is treated as new.
				entries.RemoveAt(i);
				return entry.ExpireTimeoutInMicros >= timestampInMicros;
			}
		}
		// A new frame is remembered for 100 milliseconds after its timestamp.
		entries.Add(new Entry(value, TimeUtils.AddMilliSecondsToMicros(timestampInMicros, 100L)));
		return false;
	}

	private void RemoveExpiredEntries()
	{
		// Entries are kept until 50 milliseconds past their expiry, longer than the match check
		// itself allows.
		long limit = TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, -50L);
		for (int i = entries.Count - 1; i >= 0; i--)
		{
			Entry entry = entries[i];
			if (entry == null)
			{
				entries.RemoveAt(i);
			}
			else if (entry.ExpireTimeoutInMicros < limit)
			{
				entries.RemoveAt(i);
			}
		}
	}
}
