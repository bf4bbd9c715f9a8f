namespace Torverex.Sympholight.Engine.Management {
    /// <summary>
    /// Unpacks a resource stream. A flag byte read after skipped header bytes selects a DES
    /// decryption step, a deflate step, or both, applied in that order.
    /// </summary>
    internal sealed class EmbeddedResourceReader
    {
        private static readonly object _buffersAccessLocker;
        internal static byte[] ReadStream(long name, System.IO.Stream stream)
        {
            try
            {
                // The first attempt runs under the lock. If it throws, the read is repeated
                // without the lock on the same stream, which is now partly consumed.
                return ReadStreamBase(stream);
            }
            catch
            {
                return ReadStream(97, (object)stream);
            }
        }
        internal static byte[] ReadStream(long name, object key)
        {
            System.IO.Stream s = key as System.IO.Stream;
            System.IO.Stream input = s;

            System.IO.MemoryStream ms = null;

            // Three header bytes are skipped, and the fourth byte is inverted to form the flags.
            for (int i = 1; i < 4; i++) s.ReadByte();
            ushort flags = (ushort)s.ReadByte();
            flags = (ushort)~flags;
            // Bit 2 means an 8-byte IV and an 8-byte key follow. A key of all zero bytes is
            // replaced by bytes derived from the assembly's public key token.
            if ((flags & 2) != 0)
            {
                System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
                byte[] iv = new byte[8];
                s.Read(iv, 0, 8);
                des.IV = iv;
                byte[] desKey = new byte[8];
                s.Read(desKey, 0, 8);
                bool keyIsEmpty = true;
                foreach (byte keyByte in desKey)
                {
                    if (keyByte != 0)
                    {
                        keyIsEmpty = false;
                        break;
                    }
                }
                if (keyIsEmpty)
                {
                    desKey = ReadNameKeyBytes(System.Reflection.Assembly.GetExecutingAssembly());
                }
                des.Key = desKey;
                if (_buffer == null)
                {
                    if (EmbeddedResourceReader._maxSizeToUseStaticBuffers == int.MaxValue)
                    {
                        _buffer.Capacity = (int)s.Length;
                    }
                    else
                    {
                        _buffer.Capacity = EmbeddedResourceReader._maxSizeToUseStaticBuffers;
                    }
                }
                // The shared static buffer is rewritten from position zero on every call, which is
                // why callers go through the lock.
                _buffer.Position = 0;

                System.Security.Cryptography.ICryptoTransform decryptor = des.CreateDecryptor();
                int inputBlockSize = decryptor.InputBlockSize;
                int outputBlockSize = decryptor.OutputBlockSize;
                byte[] outputBlock = new byte[decryptor.OutputBlockSize];
                byte[] inputBlock = new byte[decryptor.InputBlockSize];
                int position = (int)s.Position;
                int length;
                // Whole blocks are transformed while more than one block remains. The remainder
                // goes to TransformFinalBlock so that padding is removed.
                while (position + inputBlockSize < s.Length)
                {
                    s.Read(inputBlock, 0, inputBlockSize);
                    length = decryptor.TransformBlock(
                        inputBlock, 0,
                        inputBlockSize,
                        outputBlock, 0
                    );
                    _buffer.Write(outputBlock, 0, length);
                    position = position + inputBlockSize;
                }
                s.Read(inputBlock, 0, (int)(s.Length - position));
                byte[] finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int)(s.Length - position));
                _buffer.Write(finalBlock, 0, finalBlock.Length);
                input = _buffer;
                input.Position = 0;
                ms = _buffer;
            }

            // Bit 8 inflates either the decrypted buffer or the raw stream, depending on whether
            // decryption ran.
            if ((flags & 8) != 0)
            {
                if (_bufferTargetOfTransformation == null)
                {
                    if (EmbeddedResourceReader._minSizeToUseStaticBuffers == int.MinValue)
                    {
                        _bufferTargetOfTransformation.Capacity = (int)input.Length * 2;
                    }
                    else
                    {
                        _bufferTargetOfTransformation.Capacity = EmbeddedResourceReader._minSizeToUseStaticBuffers;
                    }
                }
                _bufferTargetOfTransformation.Position = 0;
                System.IO.Compression.DeflateStream deflate = new System.IO.Compression.DeflateStream(input, System.IO.Compression.CompressionMode.Decompress);
                const int chunkSize = 1000;
                byte[] chunk = new byte[chunkSize];
                int read;
                do
                {
                    read = deflate.Read(chunk, 0, chunkSize);
                    if (read > 0) _bufferTargetOfTransformation.Write(chunk, 0, read);
                }
                while (read >= chunkSize);
                ms = _bufferTargetOfTransformation;
            }
            // With neither flag set, the rest of the stream is returned as is.
            if (ms != null) return ms.ToArray();

            byte[] bytes = new byte[s.Length - s.Position];
            s.Read(bytes, 0, bytes.Length);
            return bytes;
        }
        static EmbeddedResourceReader()
        {
            _bufferTargetOfTransformation = null;

            _buffer = null;

            _maxSizeToUseStaticBuffers = int.MaxValue;

            _minSizeToUseStaticBuffers = int.MinValue;

            _bufferTargetOfTransformation = new System.IO.MemoryStream(0);

            _buffer = new System.IO.MemoryStream(0);

            _buffersAccessLocker = new object();
        }
        public EmbeddedResourceReader() { }

        /// <summary>
        /// Returns null for an unsigned assembly ("PublicKeyToken=null") or a name that does not
        /// parse. Otherwise it returns the 16 hex digits as 8 bytes in the order they are written.
        /// </summary>
        private static byte[] ReadNameKeyBytes(System.Reflection.Assembly assembly)
        {
            try
            {
                string name = assembly.FullName;

                int index = name.IndexOf("PublicKeyToken=");
                if (index < 0) index = name.IndexOf("publickeytoken=");
                if (index < 0) return null;

                index = index + 15;
                // After the 15-character marker, an 'n' means the token is null, so no key can be
                // derived.
                if (name[index] == 'n' || name[index] == 'N') return null;

                string pub = name.Substring(index, 16);
                long num = long.Parse(pub, System.Globalization.NumberStyles.HexNumber);
                byte[] pubarray = System.BitConverter.GetBytes(num);
                System.Array.Reverse(pubarray);

                return pubarray;
            }
            catch
            {
            }
            return null;
        }
        internal static byte[] ReadStreamBase(System.IO.Stream key)
        {
            lock (EmbeddedResourceReader._buffersAccessLocker)
            {
                return EmbeddedResourceReader.ReadStream(97, (object)key);
            }
        }

        private static readonly int _maxSizeToUseStaticBuffers;

        private static readonly int _minSizeToUseStaticBuffers;

        private static readonly System.IO.MemoryStream _bufferTargetOfTransformation;

        private static readonly System.IO.MemoryStream _buffer;
    }
}
