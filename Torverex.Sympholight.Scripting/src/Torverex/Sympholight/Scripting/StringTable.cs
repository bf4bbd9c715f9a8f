/*
 * Loads one byte blob from a manifest resource of the executing assembly, once, in StringTable's
 * static constructor, and serves strings from it by byte offset. ResourceDecoder turns the
 * resource stream into that blob. It skips a short header, reads an inverted flags byte, and then
 * may DES-decrypt and may inflate the rest. It stages results in shared static buffers under a
 * lock. Get decodes a length-prefixed UTF-16 string at a given offset, so callers pass fixed
 * offsets instead of literal text.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Torverex.Sympholight.Scripting
{
    internal sealed class StringTable
    {
        internal static readonly byte[] Data;

        static StringTable()
        {
            if(Data == null)
            {
                string resourceName = "RWN1ZS5TeW1waG9saWdodC5TY3JpcHRpbmck";
                byte[] nameBytes = Convert.FromBase64String(resourceName);
                resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                Data = ResourceDecoder.Decode(stream);
            }
        }

        /// <summary>
        /// The prefix at offset gives the byte length of the string after it. A first byte with the
        /// top bit clear is the whole length, 0 to 127. Top bits 10 add one byte for a 14-bit
        /// length, and top bits 11 add three bytes for a 30-bit length. For example, bytes 0x81
        /// 0x04 give (0x01 &lt;&lt; 8) | 0x04 = 260 bytes, which is 130 characters.
        /// </summary>
        internal static string Get(int offset)
        {
            int length;
            if((Data[offset] & 0x80) == 0)
            {
                length = Data[offset];
                offset++;
            }
            else if((Data[offset] & 0x40) == 0)
            {
                length = (Data[offset] & ~0x80) << 8;
                length |= Data[offset + 1];
                offset += 2;
            }
            else
            {
                length = (Data[offset] & ~0xC0) << 24;
                length |= Data[offset + 1] << 16;
                length |= Data[offset + 2] << 8;
                length |= Data[offset + 3];
                offset += 4;
            }

            if(length < 1)
                return string.Empty;

            // Encoding.Unicode is UTF-16 little-endian, so length counts bytes, two per character.
            // Interning makes every lookup of one offset return the same string instance.
            return string.Intern(Encoding.Unicode.GetString(Data, offset, length));
        }
    }


    internal sealed class ResourceDecoder
    {
        private static readonly object SyncRoot = new object();
        private static readonly MemoryStream DecryptBuffer = new MemoryStream(0);
        private static readonly MemoryStream InflateBuffer = new MemoryStream(0);

        /// <summary>
        /// Parses the 16 hex digits after "PublicKeyToken=" in the assembly's full name into 8
        /// bytes. A missing token, a "null" token or any parse error returns null. On a
        /// little-endian machine BitConverter writes the lowest byte first, so the reversal puts
        /// the bytes in the order the hex text reads.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                string fullName = assembly.FullName;
                int index = fullName.IndexOf("PublicKeyToken=");
                if(index < 0)
                    index = fullName.IndexOf("publickeytoken=");

                if(index < 0)
                    return null;

                index += 15;
                if(fullName[index] == 'n' || fullName[index] == 'N')
                    return null;

                string token = fullName.Substring(index, 16);
                long value = long.Parse(token, System.Globalization.NumberStyles.HexNumber);
                byte[] bytes = BitConverter.GetBytes(value);
                Array.Reverse(bytes);
                return bytes;
            }
            catch
            {
            }
            return null;
        }

        private static byte[] DecodeLocked(Stream input)
        {
            lock(SyncRoot)
            {
                return DecodeCore(input);
            }
        }

        internal static byte[] Decode(Stream input)
        {
            try
            {
                return DecodeLocked(input);
            }
            catch
            {
                return DecodeCore(input);
            }
        }

        /// <summary>
        /// Layout: three ignored bytes, then one flags byte stored bitwise inverted. When bit value
        /// 2 is set, an 8-byte DES IV and an 8-byte key come before the ciphertext, and an all-zero
        /// key field means the public key token is used instead. Bit value 8 means the data left
        /// after any decryption is Deflate-compressed.
        /// </summary>
        private static byte[] DecodeCore(Stream input)
        {
            Stream source = input;
            MemoryStream result = null;

            for(int i = 1; i < 4; i++)
                input.ReadByte();

            ushort flags = (ushort)input.ReadByte();
            flags = (ushort)~flags;

            if((flags & 2) != 0)
            {
                var des = new DESCryptoServiceProvider();
                byte[] iv = new byte[8];
                input.Read(iv, 0, 8);
                des.IV = iv;

                byte[] key = new byte[8];
                input.Read(key, 0, 8);
                if(key.All(b => b == 0))
                    key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                des.Key = key;

                DecryptBuffer.Position = 0L;

                ICryptoTransform decryptor = des.CreateDecryptor();
                int blockSize = decryptor.InputBlockSize;
                byte[] output = new byte[decryptor.OutputBlockSize];
                byte[] block = new byte[blockSize];
                int position = (int)input.Position;

                // Full blocks are transformed while more than one block remains, so the last 1 to
                // blockSize bytes go to TransformFinalBlock, which strips padding. With 8-byte
                // blocks, ciphertext starting at 17 and a length of 41, the loop handles 17 and 25
                // and stops at 33, leaving 8 bytes.
                for(; position + blockSize < input.Length; position += blockSize)
                {
                    input.Read(block, 0, blockSize);
                    int written = decryptor.TransformBlock(block, 0, blockSize, output, 0);
                    DecryptBuffer.Write(output, 0, written);
                }

                input.Read(block, 0, (int)(input.Length - position));
                byte[] last = decryptor.TransformFinalBlock(block, 0, (int)(input.Length - position));
                DecryptBuffer.Write(last, 0, last.Length);

                source = DecryptBuffer;
                source.Position = 0L;
                result = DecryptBuffer;
            }

            if((flags & 8) != 0)
            {
                InflateBuffer.Position = 0L;
                var deflate = new DeflateStream(source, CompressionMode.Decompress);
                byte[] buffer = new byte[1000];
                int read;
                do
                {
                    read = deflate.Read(buffer, 0, buffer.Length);
                    if(read > 0)
                        InflateBuffer.Write(buffer, 0, read);
                }
                while(read >= buffer.Length);
                result = InflateBuffer;
            }

            if(result != null)
                return result.ToArray();

            byte[] raw = new byte[input.Length - input.Position];
            input.Read(raw, 0, raw.Length);
            return raw;
        }
    }
}
