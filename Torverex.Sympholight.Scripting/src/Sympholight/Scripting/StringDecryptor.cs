/*
 * Loads a byte table from an embedded resource once, in the static constructor. It returns strings
 * stored in that table as a length prefix followed by UTF-16 bytes, and interns each result.
 */
using System;
using System.IO;
using System.Reflection;

namespace Sympholight.Scripting
{
    internal sealed class StringDecryptor
    {
		internal static readonly byte[] _value;

        static StringDecryptor()
        {
            if (_value == null)
            {
                string base64String = "RWN1ZS5TeW1waG9saWdodC5TY3JpcHRpbmck";
                byte[] encodedData = Convert.FromBase64String(base64String);
                base64String = System.Text.Encoding.UTF8.GetString(encodedData, 0, encodedData.Length);
                System.IO.Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(base64String);
                _value = StreamHelper.StreamToByteArray(97, resourceStream);
            }
        }
        
        /// <summary>
        /// The first byte at index sets the width of the length prefix. If its top bit is clear,
        /// the length is 1 byte; bits 10 give a 2-byte length of 14 bits, and bits 11 give a 4-byte
        /// length of 30 bits. Example: bytes 0x81 0x04 give (0x01 &lt;&lt; 8) | 0x04 = 260 bytes,
        /// so 130 UTF-16 characters follow.
        /// </summary>
        internal static string Decrypt(int index)
        {
            int size = 0;

            if ((_value[index] & 0x80) == 0)
            {
                // Длина записана в 1 байте.
                size = _value[index];
                index++;
            }
            else if ((_value[index] & 0x40) == 0)
            {
                // Длина записана в 2 байтах.
				size = (_value[index] & (~0x80)) << 8;
				size |= _value[index + 1];
				index += 2;
            }
			else
			{
				// Длина записана в 4 байтах.
				size = (_value[index] & (~0xC0)) << 24;
				size |= _value[index + 1] << 16;
				size |= _value[index + 2] << 8;
				size |= _value[index + 3];
				index += 4;
			}

			if (size < 1)
			{
				return System.String.Empty;
			}

			string str = System.Text.Encoding.Unicode.GetString(_value, index, size);
			return System.String.Intern(str);
        }
    }
}
