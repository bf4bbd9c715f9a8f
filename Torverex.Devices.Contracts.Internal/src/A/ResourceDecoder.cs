/*
 * Turns a resource stream into a byte array. It reads a short header, then, as the header's flag
 * byte asks, DES-decrypts and deflate-decompresses the rest. Decode(Stream) locks a shared object
 * and hands the stream to the core overload. The core overload writes its output into one of two
 * static MemoryStreams and returns a copy of the last one written. Because those buffers are
 * shared by every call, callers go through the locking overload or the wrapper that calls it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;
using System.Reflection;
using System.IO.Compression;

namespace A
{
    sealed class ResourceDecoder
    {
        /// <summary>
        /// Guards the static buffers below; Decode(Stream) takes it around each decode it starts.
        /// </summary>
        static readonly object syncRoot;

        static readonly int decryptCapacity;
        static readonly int inflateCapacity;

        /// <summary>
        /// Shared output buffers: decrypted bytes go into decryptBuffer and inflated bytes into
        /// inflateBuffer, and each decode rewinds the one it uses to position zero before writing.
        /// </summary>
        static readonly MemoryStream decryptBuffer;
        static readonly MemoryStream inflateBuffer;
        static readonly byte reserved;

        static ResourceDecoder()
        {
            decryptBuffer = null;
            inflateBuffer = null;
            decryptCapacity = Int32.MaxValue;
            inflateCapacity = Int32.MinValue;
            decryptBuffer = new MemoryStream(0);
            inflateBuffer = new MemoryStream(0);
            syncRoot = new Object();
        } // ResourceDecoder statCtor

        /// <summary>
        /// Cuts the full display name at its first comma, so "Foo, Culture=neutral" gives "Foo"; a
        /// name with no comma is returned whole.
        /// </summary>
        static string GetAssemblyName(Assembly asm)
        {
            var name = asm.FullName;
            var commaIdx = name.IndexOf(',');
            if (commaIdx >= 0)
                name = name.Substring(0, commaIdx);
            return name;
        } // GetAssemblyName()

        /// <summary>
        /// Finds the 16 hex digits after PublicKeyToken= (trying two casings) and turns them into
        /// eight bytes. A missing field, a value starting with n such as null, or any parse or
        /// range failure gives null.
        /// </summary>
        static byte[] GetPublicKeyToken(Assembly asm)
        {
            try
            {
                var fullName = asm.FullName;

                var index = fullName.IndexOf("PublicKeyToken=");
                if (index < 0)
                    index = fullName.IndexOf("publickeytoken=");

                if (index < 0)
                    return null;
                // Skips the 15 characters of the field name so that index points at the first hex
                // digit.
                index += 15;

                if (fullName[index] == 'n' || fullName[index] == 'N')
                    return null;

                var hex = fullName.Substring(index, 16);

                var tokenVal = Int64.Parse(hex, NumberStyles.HexNumber);
                // BitConverter gives the bytes in machine order, and reversing puts them in text
                // order on little-endian hosts, so "0123456789abcdef" becomes 01 23 45 67 89 ab cd
                // ef.
                var token = BitConverter.GetBytes(tokenVal);
                Array.Reverse(token);
                return token;
            }
            catch
            {
            }
            return null;

        } // GetPublicKeyToken()

        static public byte[] Decode(Stream s)
        {
            byte[] ret;
            // Serialises use of the shared buffers; the int 97 together with the Object cast binds
            // this call to Decode(long, Object).
            lock (ResourceDecoder.syncRoot)
            {
                ret = ResourceDecoder.Decode(97, (Object)s);
            }
            return ret;
        } // Decode()

        /// <summary>
        /// If the locked decode throws, this retries once through Decode(long, Object) directly,
        /// outside the lock, on the same stream at whatever position the failed attempt left it.
        /// </summary>
        static public byte[] Decode(long h, Stream s)
        {
            try
            {
                return Decode(s);
            }
            catch
            {
                return Decode(97, (Object)s);
            }
        } // Decode()

        /// <summary>
        /// Skips three header bytes and reads the flag byte, then may decrypt from the current
        /// position to the end and may inflate. Output comes from the last buffer written or, when
        /// neither flag is set, from the bytes left in the input.
        /// </summary>
        static public byte[] Decode(long h, Object O)
        {
            var originalStream = O as Stream;
            var testStream = (Stream)originalStream;
            MemoryStream nullStream = null;

            // Read header...
            
            for (var i = 1; i < 4; ++i)
                originalStream.ReadByte();

            // The flag byte is stored inverted. For example, 0xF5 reads as 0x00F5 and inverts to
            // 0xFF0A, which sets both the ENCRYPTION (2) and COMPRESSION (8) bits. A ReadByte
            // result of -1 at end of stream becomes 0xFFFF and inverts to zero, so no flag is set.
            var flagBits = (UInt16)originalStream.ReadByte();
            flagBits = (ushort)~flagBits;

            const int ENCRYPTION = 2;
            const int COMPRESSION = 8;

            if ((flagBits & ENCRYPTION) != 0)
            {
                // The IV and then the key follow the flag byte, eight bytes each, which matches
                // the DES block and key sizes.
                var algo = new DESCryptoServiceProvider();
                var iv = new byte[8];
                originalStream.Read(iv, 0, 8);
                algo.IV = iv;

                var key = new byte[8];
                originalStream.Read(key, 0, 8);

                var allZero = true;
                foreach (var o in key)
                {
                    if (o != 0)
                    {
                        allZero = false;
                        break;
                    }
                }

                if (allZero)
                {
                    // An all-zero key means the assembly's public key token is the key.
                    key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }
                algo.Key = key;
                if (decryptBuffer == null)
                {
                    if (decryptCapacity == int.MaxValue)
                        decryptBuffer.Capacity = (int)originalStream.Length;
                    else
                        decryptBuffer.Capacity = decryptCapacity;
                }
                decryptBuffer.Position = 0;
                var decryptor = algo.CreateDecryptor();

                var blockInputSize = decryptor.InputBlockSize;
                var blockOutputSize = decryptor.OutputBlockSize;

                {
                    var outData = new byte[blockOutputSize];
                    var inData = new byte[blockInputSize];
                    var i = (int)originalStream.Position;
                    // Feeds whole blocks while more than one block remains and keeps the last
                    // stretch for TransformFinalBlock, which strips the padding. After the 20-byte
                    // header, a 36-byte stream gives one TransformBlock for bytes 20–27 and a
                    // final block for bytes 28–35.
                    while (i + blockInputSize < originalStream.Length)
                    {
                        originalStream.Read(inData, 0, blockInputSize);

                        var numBytes = decryptor.TransformBlock(inData, 0, blockInputSize, outData, 0);
                        decryptBuffer.Write(outData, 0, numBytes);
                        i += blockInputSize;
                    }

                    originalStream.Read(inData, 0, (int)(originalStream.Length - i));

                    {
                        var endData = decryptor.TransformFinalBlock(inData, 0, (int)(originalStream.Length - i));
                        decryptBuffer.Write(endData, 0, endData.Length);
                        // Points the decompression step at the decrypted bytes, read from their
                        // start, instead of at the raw stream.
                        testStream = decryptBuffer;
                        testStream.Position = 0;

                        nullStream = decryptBuffer;
                    }
                }
            }

            if ((flagBits & COMPRESSION) != 0)
            {
                if (inflateBuffer == null)
                {
                    if (inflateCapacity == Int32.MinValue)
                        inflateBuffer.Capacity = (int)testStream.Length * 2;
                    else
                        inflateBuffer.Capacity = inflateCapacity;
                }
                inflateBuffer.Position = 0;
                // Inflates from testStream, which is the decrypted buffer when encryption was set
                // and otherwise the original stream just past its four header bytes.
                var strm = new DeflateStream(testStream, CompressionMode.Decompress);
                var outputSize = 1000;
                var decompBytes = new byte[outputSize];
                int decompCount;
                // Reads in 1000-byte chunks and stops after the first read that returns fewer than
                // 1000 bytes.
                do
                {
                    decompCount = strm.Read(decompBytes, 0, outputSize);
                    if (decompCount > 0)
                        inflateBuffer.Write(decompBytes, 0, decompCount);

                } while (decompCount >= outputSize);
                nullStream = inflateBuffer;
            }

            // nullStream is the inflate buffer if compression ran, or else the decrypt buffer if
            // decryption ran; ToArray copies that buffer's whole contents.
            if (nullStream != null)
                return nullStream.ToArray();

            // With no flags set, returns the rest of the input unchanged, starting just after the
            // header.
            var retData = new byte[originalStream.Length - originalStream.Position];
            originalStream.Read(retData, 0, retData.Length);
            return retData;

        } // Decode()

    } // class ResourceDecoder

} // namespace A
