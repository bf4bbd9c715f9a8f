/*
 * Loads a byte table from an embedded resource of the executing assembly and reads length-prefixed
 * UTF-16 strings out of it by byte offset. The static constructor fills Data once, and GetString
 * decodes one entry starting at a given offset.
 */
using System;
using System.Text;
using System.Reflection;
using System.IO;

namespace A
{
    sealed class StringTable {
        internal static readonly byte[] Data;

        static StringTable() {
            if (Data is null) {
                string strBase64Decoded = "RWN1ZS5EYWxpJA==";
                byte[] nameBytes = Convert.FromBase64String (strBase64Decoded);
                strBase64Decoded = Encoding.UTF8.GetString (nameBytes, 0, nameBytes.Length);
                // The resource name comes from the Base64 text above, and the stream is handed to
                // IIA.H together with 97L to produce Data.
                Stream resourceStream = Assembly.GetExecutingAssembly ().GetManifestResourceStream (strBase64Decoded);
                Data = IIA.H (97L, resourceStream);
            }
        }

        public StringTable () {
        }

        /// <summary>
        /// The index is a byte offset into Data where a length prefix starts. With the first byte
        /// 0x81 followed by 0x04, the top bit is cleared and the length is (0x01 &lt;&lt; 8) | 0x04
        /// = 260 bytes, which is 130 characters.
        /// </summary>
        internal static string GetString(int index) {
            int num = 0;
            if ((Data[index] & 128) == 0) {
                num = Data[index];
                index++;
            } else if ((Data[index] & 64) == 0) {
                num = (Data[index] & -129) << 8;
                num |= Data[index + 1];
                index += 2;
            } else {
                // Four-byte form: both of the top two flag bits are cleared before the shift.
                num = (Data[index] & -193) << 24;
                num |= Data[index + 1] << 16;
                num |= Data[index + 2] << 8;
                num |= Data[index + 3];
                index += 4;
            }
            // A length of zero returns the empty string without reading any character bytes.
            if (num < 1) {
                return string.Empty;
            }
            string text = Encoding.Unicode.GetString (Data, index, num);
            return string.Intern (text);
        }
    }
}
