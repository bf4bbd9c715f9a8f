/*
 * Unpacks a byte payload from a stream with a four-byte header whose last byte selects optional
 * DES decryption and then optional deflate decompression, applied in that order. Decrypted and
 * inflated bytes go through two static MemoryStreams shared by every call, so the public entry
 * point takes a lock before calling the worker overload. When neither step is selected, the bytes
 * after the header are returned as they are. An all-zero key in the stream is replaced by the
 * executing assembly's public key token.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using System.IO.Compression;
using System.Globalization;

namespace A
{
    /// <summary>
    /// Helper class to decrypt encrypted streams.
    /// </summary>
    internal class ResourceDecryptor
    {
        private static readonly object SyncRoot = new object();

        private static readonly MemoryStream DecryptedBuffer = null;

        private static readonly MemoryStream InflatedBuffer = null;


        static ResourceDecryptor()
        {
            DecryptedBuffer = new MemoryStream(0);
            InflatedBuffer = new MemoryStream(0);
        }

        /// <summary>
        /// Returns null when the assembly is unsigned or the name can't be parsed; the catch
        /// swallows any parse or range error.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                string fullName = assembly.FullName;
                int index = fullName.IndexOf("PublicKeyToken=");
                if (index < 0)
                {
                    index = fullName.IndexOf("publickeytoken=");
                }

                if (index < 0)
                {
                    return null;
                }

                // Skips past the 15 characters of "PublicKeyToken=", landing on the token's first
                // hex digit.
                index += 15;
                // An unsigned assembly reads "PublicKeyToken=null", so a leading 'n' means there
                // is no token.
                if (fullName[index] == 'n' || fullName[index] == 'N')
                {
                    return null;
                }

                string tokenText = fullName.Substring(index, 16);
                long token = long.Parse(tokenText, NumberStyles.HexNumber);
                byte[] tokenBytes = BitConverter.GetBytes(token);
                // GetBytes yields least-significant byte first on little-endian hosts, so
                // reversing restores text order: "0123456789abcdef" becomes 01 23 45 67 89 AB CD
                // EF.
                Array.Reverse(tokenBytes);
                return tokenBytes;
            }
            catch
            {
            }

            return null;
        }

        internal static byte[] Decrypt(Stream stream)
        {
            byte[] result;
            // The lock serialises use of the shared static buffers.
            lock (ResourceDecryptor.SyncRoot)
            {
                result = Decrypt(97L, (object)stream);
            }

            return result;
        }

        /// <summary>
        /// On failure it retries through the worker overload, which takes no lock.
        /// </summary>
        internal static byte[] Decrypt(long seed, Stream stream)
        {
            try
            {
                return ResourceDecryptor.Decrypt(stream);
            }
            catch
            {
                return ResourceDecryptor.Decrypt(97L, (object)stream);
            }
        }

        internal static byte[] Decrypt(long seed, object data)
        {
            Stream source = data as Stream;
            Stream current = source;
            MemoryStream result = null;
            // Skips the first three header bytes; only the fourth is read as flags.
            for (int i = 1; i < 4; i++)
            {
                source.ReadByte();
            }

            ushort flags = (ushort)source.ReadByte();
            // The flags byte is stored inverted: a stored 0xF5 becomes 0x0A here, so both bit 2
            // and bit 8 are set.
            flags = (ushort)(~flags);
            if ((flags & 2) != 0)
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] iv = new byte[8];
                source.Read(iv, 0, 8);
                des.IV = iv;
                byte[] key = new byte[8];
                int keyBytesRead = source.Read(key, 0, 8);
                bool keyIsEmpty = true;
                foreach (byte keyByte in key)
                {
                    if (keyByte != 0)
                    {
                        keyIsEmpty = false;
                        break;
                    }
                }

                if (keyIsEmpty)
                {
                    key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }

                des.Key = key;
                // Resets only the position, so the buffer is rewritten from the start on each
                // call.
                DecryptedBuffer.Position = 0L;
                ICryptoTransform decryptor = des.CreateDecryptor();
                int inputBlockSize = decryptor.InputBlockSize;
                int outputBlockSize = decryptor.OutputBlockSize;
                byte[] outputBlock = new byte[decryptor.OutputBlockSize];
                byte[] inputBlock = new byte[decryptor.InputBlockSize];
                int position = (int)source.Position;
                int transformed;
                // Every block except the last goes through TransformBlock, leaving the final block
                // for TransformFinalBlock. With 8-byte blocks and 24 bytes left, two blocks loop
                // and the last 8 bytes finish.
                while (position + inputBlockSize < source.Length)
                {
                    int bytesRead = source.Read(inputBlock, 0, inputBlockSize);
                    transformed = decryptor.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
                    DecryptedBuffer.Write(outputBlock, 0, transformed);
                    position += inputBlockSize;
                }

                int finalBytesRead = source.Read(inputBlock, 0, (int)(source.Length - position));
                byte[] finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int)(source.Length - position));
                DecryptedBuffer.Write(finalBlock, 0, finalBlock.Length);
                current = DecryptedBuffer;
                current.Position = 0L;
                result = DecryptedBuffer;
            }

            if ((flags & 8) != 0)
            {
                InflatedBuffer.Position = 0L;
                // Inflates the decrypted buffer when bit 2 was set, otherwise the raw source from
                // just after the header.
                DeflateStream deflate = new DeflateStream(current, CompressionMode.Decompress);
                int bufferSize = 1000;
                byte[] buffer = new byte[bufferSize];
                int read;
                do
                {
                    read = deflate.Read(buffer, 0, bufferSize);
                    if (read > 0)
                    {
                        InflatedBuffer.Write(buffer, 0, read);
                    }
                }
                while (read >= bufferSize);

                result = InflatedBuffer;
            }

            if (result != null)
            {
                return result.ToArray();
            }

            // Neither step ran, so the rest of the stream after the header is returned.
            byte[] remaining = new byte[source.Length - source.Position];
            int remainingRead = source.Read(remaining, 0, remaining.Length);
            return remaining;
        }
    }
}
