/*
 * Detects DALI frames that arrive a second time by remembering each first occurrence for 100 ms.
 * CheckIsSentTwice first purges stale entries. It then either consumes a matching entry and
 * reports whether the repeat came in time, or stores the frame as a new first occurrence.
 */
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Dali.Engine.Commands;

namespace Torverex.Dali.Engine
{
    internal class DaliSentTwiceCommands
    {
        private class Command
        {
            internal Command(uint data, long expireTimeoutInMicros)
            {
                Data = data;
                ExpireTimeoutInMicros = expireTimeoutInMicros;
            }

            internal uint Data { get; }
            internal long ExpireTimeoutInMicros { get; }
        }

        private readonly List<Command> _sentTwiceCommandList;

        internal DaliSentTwiceCommands()
        {
            _sentTwiceCommandList = new List<Command>();
        }

        internal bool CheckIsSentTwice(byte[] data, long timestampInMicros)
        {
            // Purging uses the live counter less 50 ms, not timestampInMicros, so entries are
            // kept until 50 ms past their expiry and a late-processed repeat still finds them.
            RemoveExpiredItems();

            // Only the first three bytes form the key, packed little-endian, so {0x12, 0x34, 0x56}
            // becomes 0x563412. data needs at least three bytes, otherwise the indexing throws.
            var carry = data[0] | ((uint) data[1] << 8) | ((uint) data[2] << 16);

            for (var i = 0; i < _sentTwiceCommandList.Count; i++)
            {
                var storedCommand = _sentTwiceCommandList[i];
                if (storedCommand == null || storedCommand.Data != carry) continue;
                // A match is removed whether or not it came in time, so a third identical frame
                // starts a new pair instead of matching again.
                _sentTwiceCommandList.RemoveAt(i);
                return storedCommand.ExpireTimeoutInMicros >= timestampInMicros;
            }

            _sentTwiceCommandList.Add(new Command(carry, DaliCommand.AddMilliSecondsToMicros(timestampInMicros, 100)));
            return false;
        }

        private void RemoveExpiredItems()
        {
            var timestampMs = DaliCommand.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, -50);
            // Walks backwards so RemoveAt does not shift entries that are still to be checked.
            for (var i = _sentTwiceCommandList.Count - 1; i >= 0; i--)
            {
                var storedCommand = _sentTwiceCommandList[i];
                if (storedCommand == null)
                {
                    _sentTwiceCommandList.RemoveAt(i);
                    continue;
                }

                if (storedCommand.ExpireTimeoutInMicros >= timestampMs) continue;
                _sentTwiceCommandList.RemoveAt(i);
            }
        }
    }
}
