using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Torverex.Base.Collections;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;
using Torverex.Modbus.Modbus;
namespace A
{
    /// <summary>
    /// Serialises access to the two shared static buffers below, which every decryption call reuses
    /// from position zero.
    /// </summary>
    internal sealed class ResourceDecryptor
    {
        private static readonly object syncRoot = new object();
        private static readonly int decryptBufferCapacity = int.MaxValue;
        private static readonly int inflateBufferCapacity = int.MinValue;
        private static readonly System.IO.MemoryStream decryptBuffer = new System.IO.MemoryStream(0);
        private static readonly System.IO.MemoryStream inflateBuffer = new System.IO.MemoryStream(0);
        private static readonly byte reserved;
        private static string GetAssemblyName(System.Reflection.Assembly assembly)
        {
            string name = assembly.FullName;
            int index = name.IndexOf(',');
            if (index >= 0) name = name.Substring(0, index);
            return name;
        }
        /// <summary>
        /// Returns the assembly's public key token as 8 bytes in the order written in the name, or
        /// null when it is unsigned or the name cannot be parsed.
        /// </summary>
        private static byte[] GetPublicKeyToken(System.Reflection.Assembly assembly)
        {
            try
            {
                string fullName = assembly.FullName;
                int index = fullName.IndexOf("PublicKeyToken=");
                if (index < 0) index = fullName.IndexOf("publickeytoken=");
                if (index < 0) return (null);
                // Skips the 15 characters of "PublicKeyToken=" to land on the token text.
                index += 15;
                // An unsigned assembly shows "null" here, so there is no token to return.
                if (fullName[index] == 'n' || fullName[index] == 'N') return (null);
                string tokenText = fullName.Substring(index, 16);
                long token = long.Parse(tokenText, System.Globalization.NumberStyles.HexNumber);
                
                // 16 hex characters give 8 bytes. For "0123456789abcdef", BitConverter yields
                // ef..01 on little-endian hardware, and the reverse restores 01 23 45 67 89 ab cd
                // ef.
                byte[] tokenBytes = BitConverter.GetBytes(token);
                System.Array.Reverse(tokenBytes);
                return (tokenBytes);
            }
            catch { }
            return (null);
        }
        /// <summary>
        /// Entry point that takes the lock; the overload taking object does the work and relies on
        /// callers holding it.
        /// </summary>
        internal static byte[] Decrypt(System.IO.Stream stream)
        {
            lock (syncRoot)
            {
                return (Decrypt(97L, (object)stream));
            }
        }
        internal static byte[] Decrypt(long tag, System.IO.Stream stream)
        {
            try
            {
                return (Decrypt(stream));
            }
            catch { return (Decrypt(97L, (object)stream)); }
        }
        /// <summary>
        /// Input layout: three ignored bytes, then a flag byte stored inverted. Bit 2 means DES
        /// with an 8-byte IV and an 8-byte key following. Bit 8 means the payload is deflated. With
        /// neither bit set, the rest of the stream is returned as is.
        /// </summary>
        internal static byte[] Decrypt(long tag, object source)
        {
            System.IO.Stream input = source as System.IO.Stream;
            System.IO.Stream current = input;
            System.IO.MemoryStream result = null;
            // Reads three bytes, since the loop runs for i = 1, 2 and 3.
            for (int i = 1; i < 4; i++) input.ReadByte();
            ushort flags = (ushort)input.ReadByte();
            flags = (ushort)~flags;
            if ((flags & 2) != 0)
            {
                System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
                byte[] iv = new byte[8];
                input.Read(iv, 0, 8);
                des.IV = iv;
                byte[] key = new byte[8];
                input.Read(key, 0, 8);
                bool keyIsEmpty = true;
                foreach (byte keyByte in key)
                    if (keyByte != 0)
                    {
                        keyIsEmpty = false;
                        break;
                    }
                // An all-zero stored key is replaced by the executing assembly's public key token.
                if (keyIsEmpty) key = GetPublicKeyToken(System.Reflection.Assembly.GetExecutingAssembly());
                des.Key = key;
                if (decryptBuffer == null)
                    if (decryptBufferCapacity == int.MaxValue) decryptBuffer.Capacity = (int)input.Length;
                    else decryptBuffer.Capacity = decryptBufferCapacity;
                decryptBuffer.Position = 0L;
                System.Security.Cryptography.ICryptoTransform decryptor = des.CreateDecryptor();
                int blockSize = decryptor.InputBlockSize;
                byte[] outputBlock = new byte[decryptor.OutputBlockSize];
                byte[] inputBlock = new byte[decryptor.InputBlockSize];
                int position = (int)input.Position;
                // The strict "<" always leaves the last block for TransformFinalBlock, which
                // handles the padding.
                for (; position + blockSize < input.Length; position += blockSize)
                {
                    input.Read(inputBlock, 0, blockSize);
                    int written = decryptor.TransformBlock(inputBlock, 0, blockSize, outputBlock, 0);
                    decryptBuffer.Write(outputBlock, 0, written);
                }
                input.Read(inputBlock, 0, (int)(input.Length - position));
                byte[] finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int)(input.Length - position));
                decryptBuffer.Write(finalBlock, 0, finalBlock.Length);
                current = decryptBuffer;
                current.Position = 0L;
                result = decryptBuffer;
            }
            // Inflates the decrypted buffer when bit 2 was set, otherwise the raw input at its
            // current position.
            if ((flags & 8) != 0)
            {
                if (inflateBuffer == null)
                    if (inflateBufferCapacity == int.MinValue) inflateBuffer.Capacity = (int)current.Length * 2;
                    else inflateBuffer.Capacity = inflateBufferCapacity;
                inflateBuffer.Position = 0L;
                System.IO.Compression.DeflateStream inflater = new System.IO.Compression.DeflateStream(current, System.IO.Compression.CompressionMode.Decompress);
                int chunkSize = 1000;
                byte[] chunk = new byte[chunkSize];
                int read;
                do
                {
                    read = inflater.Read(chunk, 0, chunkSize);
                    if (read > 0) inflateBuffer.Write(chunk, 0, read);
                }
                while (read >= chunkSize);
                result = inflateBuffer;
            }
            if (result != null)
                return (result.ToArray());
            // No transform applied, so the bytes after the four header bytes are the payload.
            byte[] remaining = new byte[input.Length - input.Position];
            input.Read(remaining, 0, remaining.Length);
            return (remaining);
        }
    }
}
