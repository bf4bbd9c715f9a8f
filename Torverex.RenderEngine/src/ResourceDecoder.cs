using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;

namespace Torverex.RenderEngine {
    /// <summary>
    ///   Decodes embedded manifest resources, which may be encrypted and compressed.
    /// </summary>
    internal class ResourceDecoder {
        private static readonly object syncRoot;
        private static readonly int initialDecryptedCapacity;
        private static readonly int initialDecompressedCapacity;

        private static readonly MemoryStream decryptedStream;
        private static readonly MemoryStream decompressedStream;

        static ResourceDecoder() {
            decryptedStream = null;

            decompressedStream = null;
            initialDecryptedCapacity = int.MaxValue;
            initialDecompressedCapacity = int.MinValue;
            decryptedStream = new MemoryStream(0);

            decompressedStream = new MemoryStream(0);
            syncRoot = new object();
        }

        /// <summary>
        /// Parses the 16 hex digits after "PublicKeyToken=" into 8 bytes. Returns null when the
        /// token is missing, is "null", or cannot be parsed.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly) {
            try {
                string fullName = assembly.FullName;

                int num2 = fullName.IndexOf("PublicKeyToken=");
                if (num2 < 0) {
                    num2 = fullName.IndexOf("publickeytoken=");
                }
                if (num2 < 0) {
                    return null;
                }
                num2 += 15;
                if (fullName[num2] == 'n' || fullName[num2] == 'N') {
                    return null;
                }
                string str2 = fullName.Substring(num2, 16);
                long num3 = long.Parse(str2, NumberStyles.HexNumber);
                byte[] bytes = BitConverter.GetBytes(num3);
                // BitConverter produces the bytes in machine order. Reversing them on a
                // little-endian machine puts them in the order the hex text is written.
                Array.Reverse(bytes);
                return bytes;
            }
            catch {
            }
            return null;
        }
        

        /// <summary>
        /// The decryption and decompression buffers are static and shared, so decoding is
        /// serialized on syncRoot.
        /// </summary>
        internal static byte[] DecodeSynchronized(Stream stream) {
            byte[] decoded;
            Object thisObj;
            System.Threading.Monitor.Enter(thisObj = syncRoot);
            try {
                decoded = ResourceDecoder.DecodeCore(97L, (object)stream);
            }
            finally {
                System.Threading.Monitor.Exit(thisObj);
            }
            return decoded;
        }

        /// <summary>
        /// The tag argument is not used. Both paths decode with the fixed tag 97, and the
        /// unsynchronized path runs only if the locked call throws.
        /// </summary>
        internal static byte[] Decode(long tag, Stream stream) {
            try {
              return ResourceDecoder.DecodeSynchronized(stream);
            }
            catch {
                return ResourceDecoder.DecodeCore(97L, (object)stream);
            }
        }

        internal static byte[] DecodeCore(long tag, Object source) {
            Stream stream = source as Stream;
            MemoryStream result = null;
            // Skips the three header bytes. The fourth byte, once inverted, holds the flags.
            for (int i = 1; i < 4; i++) {
                stream.ReadByte();
            }

            ushort flags = (ushort)stream.ReadByte();
            flags = (ushort)~flags;

            // Flag bit 2 means the rest is DES-encrypted, preceded by an 8-byte IV and an 8-byte
            // key.
            if ((flags & 2) != 0) {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();

                byte[] iv = new byte[8];
                stream.Read(iv, 0, 8);
                des.IV = iv;

                byte[] key = new byte[8];
                stream.Read(key, 0, 8);
                bool keyIsEmpty = true;
                foreach (byte keyByte in key) {
                    if (keyByte != 0) {
                        keyIsEmpty = false;
                        break;
                    }
                }
                if (keyIsEmpty) {
                    key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }
                des.Key = key;

                if (decryptedStream == null) {
                    if (initialDecryptedCapacity == int.MaxValue) {
                        decryptedStream.Capacity = (int)stream.Length;
                    }
                    else {
                        decryptedStream.Capacity = initialDecryptedCapacity;
                    }
                }
                // The shared buffer is rewound for every call. ToArray returns its whole length,
                // so any longer previous content is still included.
                decryptedStream.Position = 0L;

                ICryptoTransform transform = des.CreateDecryptor();
                int inputBlockSize = transform.InputBlockSize;
                byte[] outputBlock = new byte[transform.OutputBlockSize];
                byte[] inputBlock = new byte[inputBlockSize];
                int position = (int)stream.Position;
                // Whole blocks are decrypted while more than one block remains. The last, possibly
                // shorter, block goes through TransformFinalBlock, which strips the padding.
                while ((position + inputBlockSize) < stream.Length) {
                    stream.Read(inputBlock, 0, inputBlockSize);
                    int written = transform.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
                    decryptedStream.Write(outputBlock, 0, written);
                    position += inputBlockSize;
                }
                stream.Read(inputBlock, 0, (int)(stream.Length - position));
                byte[] finalBlock = transform.TransformFinalBlock(inputBlock, 0, (int)(stream.Length - position));
                decryptedStream.Write(finalBlock, 0, finalBlock.Length);

                // Decompression, if flagged, reads from the decrypted buffer instead of the
                // resource stream.
                stream = decryptedStream;
                stream.Position = 0L;
                result = decryptedStream;
            }

            // Flag bit 8 means the data is raw-deflate compressed.
            if ((flags & 8) != 0) {
                if (decompressedStream == null) {
                    if (initialDecompressedCapacity == int.MinValue) {
                        decompressedStream.Capacity = (int)stream.Length * 2;
                    }
                    else {
                        decompressedStream.Capacity = initialDecompressedCapacity;
                    }
                }
                decompressedStream.Position = 0L;
                DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress);

                int bufferSize = 1000;
                byte[] buffer = new byte[bufferSize];
                int read;
                do {
                    read = deflateStream.Read(buffer, 0, bufferSize);
                    if (read > 0) {
                        decompressedStream.Write(buffer, 0, read);
                    }
                } while (read >= bufferSize);
                result = decompressedStream;
            }

            if (result != null) {
                return result.ToArray();
            }

            // With neither flag set, the bytes after the header are returned unchanged.
            byte[] bytes = new byte[stream.Length - stream.Position];
            stream.Read(bytes, 0, bytes.Length);
            return bytes;
        }
    }
}
