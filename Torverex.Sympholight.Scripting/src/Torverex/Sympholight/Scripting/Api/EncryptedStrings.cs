/*
 * Loads a byte table once from a manifest resource passed through ResourceDecryptor.Decrypt, and
 * serves strings from it by byte offset. Each entry is a byte count of variable width, followed by
 * that many bytes of UTF-16 text.
 */
using System;

namespace Torverex.Sympholight.Scripting.Api;

internal class EncryptedStrings
{
	internal static readonly byte[] data;

	static EncryptedStrings()
	{
		if (data == null)
		{
			string s = "RWN1ZS5TeW1waG9saWdodC5TY3JpcHRpbmck";
			byte[] array = Convert.FromBase64String(s);
			s = System.Text.Encoding.UTF8.GetString(array, 0, array.Length);
			System.IO.Stream manifestResourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(s);
			data = ResourceDecryptor.Decrypt(97L, manifestResourceStream);
		}
	}

	internal static string Get(int offset)
	{
		int num = 0;
		// A top bit of 0 means a one-byte count of 0–127. A prefix of 10 means two bytes, and a
		// prefix of 11 means four bytes, with the marker bits masked off.
		if ((data[offset] & 0x80) == 0)
		{
			num = data[offset];
			offset++;
		}
		else if ((data[offset] & 0x40) == 0)
		{
			// Example: the bytes 0x81 0x02 give (0x01 << 8) | 0x02 = 258 bytes, which is 129
			// UTF-16 characters.
			num = (data[offset] & -129) << 8;
			num |= data[offset + 1];
			offset += 2;
		}
		else
		{
			num = (data[offset] & -193) << 24;
			num |= data[offset + 1] << 16;
			num |= data[offset + 2] << 8;
			num |= data[offset + 3];
			offset += 4;
		}
		// A count of zero returns the shared empty string without decoding anything.
		if (num < 1)
		{
			return string.Empty;
		}
		string @string = System.Text.Encoding.Unicode.GetString(data, offset, num);
		return string.Intern(@string);
	}
}
