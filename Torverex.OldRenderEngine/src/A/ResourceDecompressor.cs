/*
 * Turns a resource stream into a byte array by reading a small header and then acting on one flag
 * byte. Depending on that byte, it decrypts the rest with DES, inflates it with Deflate, does both
 * in that order, or returns it unchanged. Decrypted and inflated bytes go into two static
 * MemoryStreams shared by all calls, and the Stream overload takes a lock so those buffers serve
 * one caller at a time. The key is read from the stream unless its eight bytes are all zero, in
 * which case the executing assembly's public key token is used instead.
 */
using System;
using System.IO;
using System.Reflection;

namespace A
{
    internal sealed class ResourceDecompressor
    {
        /// <summary>
        /// Guards the shared static streams below; taken by the single-argument Decompress.
        /// </summary>
        private static readonly object syncRoot;
        private static readonly int maxWidth;
        private static readonly int maxHeight;

        private static readonly MemoryStream streamCompressed;
        private static readonly MemoryStream streamDecompressed;
        private static readonly byte keyLength;

        static ResourceDecompressor()
        {
            streamCompressed = null;
            streamDecompressed = null;

            maxHeight = Int32.MinValue;
            maxWidth = Int32.MaxValue;

            streamCompressed = new MemoryStream(0);
            streamDecompressed = new MemoryStream(0);
            syncRoot = new object();
        }

        public ResourceDecompressor()
        {
        }

        /// <summary>
        /// Returns the part of an assembly's full name before the first comma, or the whole name
        /// when there is no comma.
        /// </summary>
        private static string GetAssemblyName(Assembly assembly)
        {
            string name = assembly.FullName;
            int index = name.IndexOf(',');

            if (index >= 0)
            {
                name = name.Substring(0, index);
            }

            return name;
        }

        /// <summary>
        /// Reads the 16 hex digits after PublicKeyToken= in the assembly's full name and returns
        /// them as 8 bytes. It returns null when the marker is missing, when the token is written
        /// as null, or when parsing fails, since every exception is swallowed.
        /// </summary>
        private static byte[] GetAssemblyPublicKey(Assembly assembly)
        {
            try
            {
                string name = assembly.FullName;
                int index = name.IndexOf("PublicKeyToken=");
                if (index < 0)
                {
                    index = name.IndexOf("publickeytoken=");
                }
                if (index < 0)
                {
                    return null;
                }
                // Moves past the 15 characters of the PublicKeyToken= marker to the first hex
                // digit.
                index += 15;
                if (name[index] == 'n' || name[index] == 'N')
                {
                    return null;
                }

                string tokenStr = name.Substring(index, 16);
                long result = Int64.Parse(tokenStr,
                                          System.Globalization.NumberStyles.HexNumber);

                byte[] token = BitConverter.GetBytes(result);
                // BitConverter yields the low byte first on little-endian hosts, so reversing puts
                // the bytes in the order the hex text lists them.
                Array.Reverse(token);
                return token;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Holds syncRoot for the whole decode; the seed passed on is not read by the overload it
        /// calls.
        /// </summary>
        internal static byte[] Decompress(Stream source)
        {
            byte[] result;
            lock (syncRoot)
                result = Decompress(97L, (object)source);
            return result;
        }

        /// <summary>
        /// Delegates to the locked overload and, on any exception, calls the object overload
        /// directly, outside the lock.
        /// </summary>
        internal static byte[] Decompress(long seed, Stream source)
        {
            try
            {
                return Decompress(source);
            }
            catch
            {
                return Decompress(97L, (object)source);
            }
        }

        internal static byte[] Decompress(long seed, object section)
        {
            Stream stream = section as Stream;
            Stream stream2 = stream;
            MemoryStream memory = null;
            int i;

            // Skips three header bytes; the fourth byte holds the flags.
            for (i = 1; i < 4; i++)
            {
                stream.ReadByte();
            }
            ushort flags = (ushort)stream.ReadByte();

            // Flags are stored inverted, so a bit counts as set when it is clear in the stored
            // byte. Example: stored 0xF5 inverts to low byte 0x0A, which has bit 1 (decrypt) and
            // bit 3 (inflate) set.
            flags = (ushort)~flags;

            if ((flags & (1 << 1)) != 0)
            {
                System.Security.Cryptography.DESCryptoServiceProvider descryptoServiceProvider = new System.Security.Cryptography.DESCryptoServiceProvider();
                byte[] initialValue = new byte[8];
                // The eight-byte IV and then the eight-byte key follow the flag byte, so for a
                // stream read from position 0 the encrypted data starts at offset 20.
                stream.Read(initialValue, 0, 8);
                descryptoServiceProvider.IV = initialValue;
                byte[] segment = new byte[8];
                stream.Read(segment, 0, 8);
                bool allZeroes = true;
                foreach (byte value in segment)
                {
                    if (value != 0)
                    {
                        allZeroes = false;
                        break;
                    }
                }
                if (allZeroes)
                {
                    // An all-zero key field means the key comes from the assembly's public key
                    // token instead of the stream.
                    segment = GetAssemblyPublicKey(Assembly.GetExecutingAssembly());
                }

                descryptoServiceProvider.Key = segment;

                if (streamDecompressed == null)
                {
                    if (maxWidth == Int32.MaxValue)
                    {
                        streamDecompressed.Capacity = (int)stream.Length;
                    }
                    else
                    {
                        streamDecompressed.Capacity = maxWidth;
                    }
                }

                // Writing starts at position 0 of the shared buffer on each call.
                streamDecompressed.Position = 0;
                System.Security.Cryptography.ICryptoTransform decryptService = descryptoServiceProvider.CreateDecryptor();
                int iblock = decryptService.InputBlockSize;
                int oblock = decryptService.OutputBlockSize;
                byte[] output = new byte[decryptService.OutputBlockSize];
                byte[] input = new byte[decryptService.InputBlockSize];
                int pos = (int)stream.Position;
                int count;
                // Only full blocks with more data after them go through TransformBlock, so the
                // last 1 to iblock bytes always reach TransformFinalBlock, which strips the
                // padding. Example: with 8-byte blocks, position 20 and length 36, one block is
                // read at 20; then 28 + 8 is not below 36, so bytes 28 to 35 form the final block.
                for (; pos + iblock < stream.Length; pos = pos + iblock)
                {
                    stream.Read(input, 0, iblock);
                    count = decryptService.TransformBlock(input, 0, iblock, output, 0);
                    streamDecompressed.Write(output, 0, count);
                }
                stream.Read(input, 0, (int)(stream.Length - pos));
                byte[] output2 = decryptService.TransformFinalBlock(input, 0, (int)(stream.Length - pos));
                streamDecompressed.Write(output2, 0, output2.Length);

                // If inflation is flagged, it reads the decrypted bytes from the start of the
                // shared buffer instead of the source.
                stream2 = streamDecompressed;
                stream2.Position = 0;
                memory = streamDecompressed;

            }
            if ((flags & (1 << 3)) != 0)
            {
                if (streamCompressed == null)
                {
                    if (maxHeight == Int32.MinValue)
                    {
                        streamCompressed.Capacity = ((int)stream2.Length) * 2;
                    }
                    else
                    {
                        streamCompressed.Capacity = maxHeight;
                    }
                }
                streamCompressed.Position = 0;
                System.IO.Compression.DeflateStream deflate = new System.IO.Compression.DeflateStream(stream2, System.IO.Compression.CompressionMode.Decompress);
                int readseg;
                int i1 = 1000;
                byte[] uncompressed = new byte[i1];
                // Reads up to 1000 bytes per call and stops after the first read that returns
                // fewer than 1000.
                do
                {
                    readseg = deflate.Read(uncompressed, 0, i1);
                    if (readseg > 0)
                    {
                        streamCompressed.Write(uncompressed, 0, readseg);
                    }
                }
                while (readseg >= i1);
                memory = streamCompressed;
            }
            // memory points at the last buffer written, so when both flags are set the inflated
            // output is returned; ToArray gives the caller its own array.
            if (memory != null)
            {
                return memory.ToArray();
            }
            
            // With neither flag set, the bytes after the flag byte are returned as stored.
            byte[] embeddedData = new byte[stream.Length - stream.Position];
            stream.Read(embeddedData, 0, embeddedData.Length);
            return embeddedData;
        }
    }
}
