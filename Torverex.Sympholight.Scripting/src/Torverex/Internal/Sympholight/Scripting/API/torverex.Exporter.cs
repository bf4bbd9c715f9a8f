/*
 * Recovers a byte array from a stream that starts with a four-byte header. The fourth byte,
 * bit-inverted, holds flags that select DES decryption (value 2) and deflate decompression (value
 * 8), applied in that order. Each stage writes into its own static MemoryStream, which every call
 * reuses from position zero; for that reason the Stream entry point holds a static lock. When
 * neither flag is set, the bytes after the header are returned unchanged.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Torverex.Internal.Sympholight.Scripting.API
{
    internal sealed class torverexExporter
    {
        /// <summary>
        /// Serializes Decrypt(Stream) callers, because the two buffer streams below are state
        /// shared by all calls.
        /// </summary>
        private static readonly object m_objStaticLock;
        private static readonly int m_iDCAMaxBufferSize = Int32.MaxValue;
        private static readonly int m_iDZMaxBufferSize = Int32.MinValue;
        private static readonly System.IO.MemoryStream m_objDCAStream = null;
        private static readonly System.IO.MemoryStream m_objDZStream = null;

        static torverexExporter()
        {
            // Both buffers start empty, grow as they are written, and stay for the life of the
            // process.
            m_objDCAStream = new MemoryStream( 0 );
            m_objDZStream = new MemoryStream( 0 );
            m_objStaticLock = new Object();
        }

        // Methoden
        private static string AssemblyGetName( Assembly assembly )
        {
            string str = assembly.FullName;
            int index = str.IndexOf( ',' );
            if ( index >= 0 )
            {
                str = str.Substring( 0, index );
            }
            return str;
        }
        private static byte[] AssemblyGetPublicKeyToken( Assembly assembly )
        {
            try
            {
                string fullName = assembly.FullName;
                // 15 is the length of 'PublicKeyToken=', so after the addition startIndex points
                // at the first character of the token.
                int startIndex = fullName.IndexOf( "PublicKeyToken=" );
                if ( startIndex < 0 ) startIndex = fullName.IndexOf( "publickeytoken=" );
                if ( startIndex < 0 ) return null;
                startIndex += 15;
                // A token written as null means the assembly has no public key, so there is
                // nothing to return.
                if ( fullName[startIndex] == 'n' || fullName[startIndex] == 'N' )
                {
                    return null;
                }
                else
                {
                    // The 16 hex digits parse to a long, and BitConverter gives its bytes in host
                    // order. Reversing them on a little-endian host puts them in text order, so
                    // '0123456789abcdef' becomes 01 23 45 67 89 ab cd ef.
                    string s = fullName.Substring( startIndex, 16 );
                    long i = Int64.Parse( s, NumberStyles.HexNumber );
                    byte[] bytes = BitConverter.GetBytes( i );
                    Array.Reverse( bytes );
                    return bytes;
                }
            }
            catch { }
            // Any parse failure, including a name too short for 16 digits, ends in null rather
            // than an exception.
            return null;
        }

        internal static byte[] Decrypt( Stream stream )
        {
            // The lock is held for the whole decode because the DES and deflate stages share
            // static buffers across calls.
            lock ( m_objStaticLock ) return Decrypt( 97L, (object)stream );
        }
        internal static byte[] Decrypt( long seed, Stream stream )
        {
            try
            {
                // If the locked overload throws, the exception is discarded and the object
                // overload is called directly.
                return Decrypt( stream );
            }
            catch
            {
            }
            return Decrypt( 97L, (object)stream );
        }
        internal static byte[] Decrypt( long seed, object arg )
        {
            Stream stream = arg as Stream;
            Stream sourceStream = stream;
            MemoryStream resultStream = null;

            int iterValue = 0x00000001;
            // Skips the first three header bytes; iterValue runs 1, 2, 3.
            for ( ; iterValue < 0x00000004; iterValue++ ) stream.ReadByte();
            ushort obfuscationMask = (ushort)stream.ReadByte();
            // Inverting gives the flags. A byte of 0xF5 becomes 0xFF0A as a ushort, so the bits 2
            // and 8 are set and both stages run. At end of stream ReadByte returns -1, which casts
            // to 0xFFFF and inverts to 0, so neither stage runs.
            ushort flags = (ushort)~obfuscationMask;
            if ( ( flags & 2 ) != 0 )
            {
                DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
                byte[] iv_DES = new byte[8];
                // After the flag byte, the header holds an 8-byte IV and then an 8-byte key, in
                // that order.
                stream.Read( iv_DES, 0, 8 );
                provider.IV = iv_DES;

                byte[] k_des = new byte[8];
                stream.Read( k_des, 0, 8 );
                bool allzero = true;
                foreach ( byte b in k_des )
                {
                    if ( b != 0 )
                    {
                        allzero = false;
                        break;
                    }
                }
                // When every key byte read is zero, the key is taken from the executing assembly's
                // public key token instead.
                if ( allzero )
                {
                    k_des = AssemblyGetPublicKeyToken( Assembly.GetExecutingAssembly() );
                }
                provider.Key = k_des;

                
                if ( m_objDCAStream == null )
                {
                    if ( m_iDCAMaxBufferSize == Int32.MaxValue )
                    {
                        m_objDCAStream.Capacity = (int)stream.Length;
                    }
                    else
                    {
                        m_objDCAStream.Capacity = m_iDCAMaxBufferSize;
                    }
                }

                // Rewinding the shared buffer makes this call's output overwrite the previous one
                // from the start.
                m_objDCAStream.Position = 0L;
                ICryptoTransform transform = provider.CreateDecryptor();
                int inputBlockSize = transform.InputBlockSize;
                int outputBlockSize = transform.OutputBlockSize;
                byte[] outputBuffer = new byte[outputBlockSize];
                byte[] inputBuffer = new byte[inputBlockSize];
                int position = (int)stream.Position;
                // The strict comparison keeps the last input block, even a full one, out of the
                // loop, so TransformFinalBlock handles it and removes the padding. Example with
                // 8-byte blocks: for data starting at 20 in a 44-byte stream, the loop runs at 20
                // and 28; then 36 + 8 is not below 44, so bytes 36 to 43 go to the final block.
                while ( position + inputBlockSize < stream.Length )
                {
                    stream.Read( inputBuffer, 0, inputBlockSize );
                    int written = transform.TransformBlock( inputBuffer, 0, inputBlockSize, outputBuffer, 0 );
                    m_objDCAStream.Write( outputBuffer, 0, written );
                    position += inputBlockSize;
                }
                stream.Read( inputBuffer, 0, (int)( stream.Length - position ) );
                byte[] finalBlock = transform.TransformFinalBlock( inputBuffer, 0, (int)( stream.Length - position ) );
                m_objDCAStream.Write( finalBlock, 0, finalBlock.Length );
                // The decrypted buffer becomes the input of the deflate stage when that follows,
                // and the result when it does not.
                sourceStream = m_objDCAStream;
                sourceStream.Position = 0L;
                resultStream = m_objDCAStream;
            }
            {
                if ( ( flags & 8 ) != 0 )
                {
                    if ( m_objDZStream == null )
                    {
                        if ( m_iDZMaxBufferSize == Int32.MinValue )
                        {
                            m_objDZStream.Capacity = (int)sourceStream.Length * 2;
                        }
                        else
                        {
                            m_objDZStream.Capacity = m_iDZMaxBufferSize;
                        }
                    }
                    m_objDZStream.Position = 0L;
                    // The input is the decrypted buffer when DES ran, otherwise the original
                    // stream just after the header.
                    System.IO.Compression.DeflateStream deflateStream = new System.IO.Compression.DeflateStream( sourceStream, System.IO.Compression.CompressionMode.Decompress );
                    // Reads decompressed data in chunks of 1000 bytes (0x3e8) and stops after the
                    // first read that returns less than a full chunk.
                    int count = 0x3e8;
                    byte[] chunk = new byte[count];
                    int read;
                    do
                    {
                        read = deflateStream.Read( chunk, 0, count );
                        if ( read > 0 )
                        {
                            m_objDZStream.Write( chunk, 0, read );
                        }
                    } while ( read >= count );
                    resultStream = m_objDZStream;
                }
                if ( resultStream != null )
                {
                    // ToArray copies the buffer's whole contents, whatever its Position is.
                    byte[] byteBuffer = resultStream.ToArray();
                    return byteBuffer;
                }
                {
                    // With no flags set, the bytes after the four-byte header are returned as they
                    // are; a stream holding only the header gives an empty array.
                    byte[] remaining = new byte[stream.Length - stream.Position];
                    stream.Read( remaining, 0, remaining.Length );
                    return remaining;
                }
            }
        }
    }
}
