/*
 * Loads one decoded byte blob from a manifest resource when the class is first used, then reads
 * length-prefixed UTF-16 strings out of it by byte offset.
 */
using System;
using System.IO;

namespace A
{
    sealed class StringTable
    {
        static public readonly byte[] Data;

        internal readonly int offset;

        static StringTable()
        {
            if (Data == null)
            {
                var payloadInfo0 = Convert.FromBase64String("RWN1ZS5EZXZpY2VzLkNvbnRyYWN0cy5JbnRlcm5hbCQ=");
                var filename0 = System.Text.Encoding.UTF8.GetString(payloadInfo0, 0, payloadInfo0.Length);
                // The resource name is stored as Base64 of its UTF-8 bytes and decoded here; the
                // Stream-typed argument binds Decode to the overload that falls back on exception.
                Stream resourceStream0 = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(filename0);
                Data = ResourceDecoder.Decode(97, resourceStream0);
            }
        }

        /// <summary>
        /// The length prefix is big-endian. A clear top bit means a one-byte length up to 127, bits
        /// 10 start a two-byte length and bits 11 a four-byte one. For example, 0x81 0x02 gives 258
        /// bytes, read as 129 UTF-16 characters.
        /// </summary>
        static public string GetString(int bytePosition)
        {
            int length = 0;
            if ((Data[bytePosition] & 0x80) == 0)
            {
                length = (int)Data[bytePosition];
                ++bytePosition;
            }
            else if ((Data[bytePosition] & 0x40) == 0)
            {
                length = (Data[bytePosition] & ~0x80) << 0x08;
                length |= Data[bytePosition + 1];
                bytePosition += 2;
            }
            else
            {
                length = (Data[bytePosition] & ~0xc0) << 0x18;
                length |= Data[bytePosition + 1] << 0x10;
                length |= Data[bytePosition + 2] << 0x08;
                length |= Data[bytePosition + 3];
                bytePosition += 4;
            }

            if (length < 1)
                return string.Empty;

            var str = System.Text.Encoding.Unicode.GetString(Data, bytePosition, length);
            // Interning makes repeated lookups of equal text share one instance.
            return string.Intern(str);
        } // GetString()
    } // class StringTable
} // namespace A
