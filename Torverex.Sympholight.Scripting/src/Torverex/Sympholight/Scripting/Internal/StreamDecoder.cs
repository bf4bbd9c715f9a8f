/*
 * Turns a stream with a short header into a byte array, optionally DES-decrypting and then
 * deflate-decompressing the body according to flag bits in the header. Decrypted and decompressed
 * data go into two static MemoryStreams shared by all calls and are copied out with ToArray; the
 * one-argument Load holds a static lock around this. When neither flag is set, the bytes after the
 * header are returned unchanged. Two helpers read an assembly's simple name and its public key
 * token from its full name.
 */
namespace Torverex.Sympholight.Scripting.Internal
{
	using System;
	using System.Reflection;
	using System.Text;
	using System.Globalization;
	using System.IO;
	using System.IO.Compression;
	using System.Security.Cryptography;

	internal sealed class StreamDecoder
	{
		/// <summary>
		/// Serializes use of the shared static streams for callers of Load(Stream).
		/// </summary>
		private static readonly object _lock;

		private static readonly int _bufferInitialSizeEncrypted;
		private static readonly int _bufferInitialSizeUncrypted;

		/// <summary>
		/// Reused output buffers for every call; Load rewinds them to position 0 each time instead
		/// of creating new streams.
		/// </summary>
		private static readonly MemoryStream _decryptedStream;
		private static readonly MemoryStream _decompressedStream;

		private static readonly byte _licenseOptions;


		static StreamDecoder()
		{
			_decryptedStream = null;
            
			_decompressedStream = null; 

			// These two sizes act as markers that Load compares against to choose between a size
			// derived from the input and a fixed one.
			_bufferInitialSizeEncrypted = Int32.MaxValue;
			_bufferInitialSizeUncrypted = Int32.MinValue;

			// Initialize the internal memorystreams.
			_decryptedStream = new MemoryStream(0);
			_decompressedStream = new MemoryStream(0);

			// Create the lock-object.
			_lock = new object();
		}


		/// <summary>
		/// Returns the text before the first comma of FullName, the simple name: "Foo, Version=..."
		/// gives "Foo"; without a comma the whole name is returned.
		/// </summary>
		private static string _assemblyName(Assembly a)
		{
		    string name = a.FullName;
		    int cPos = name.IndexOf(',');
		    
		    if (cPos >= 0)
		    {
		        name = name.Substring(0, cPos);
		    }

            return name;
		}

		/// <summary>
		/// Finds "PublicKeyToken=" in either casing, skips its 15 characters, returns null for a
		/// "null" token, and otherwise parses the next 16 hex digits as Int64. Reversing the
		/// GetBytes result turns little-endian order into the written order: "0123456789abcdef"
		/// becomes bytes 01 23 45 67 89 ab cd ef. Any exception, such as a too-short name, yields
		/// null.
		/// </summary>
		private static byte[] _publicKeyTokenOf(Assembly a)
		{
            try
            {
                string fullname = a.FullName;
                int index = fullname.IndexOf("PublicKeyToken=");
                
                if (index < 0)
                {
                    index = fullname.IndexOf("publickeytoken=");
                }
                
                if(index < 0)
				{
					return null;
				}

                index += 15;
                
                if ((fullname[index] == 'n') || (fullname[index] == 'N'))
                {
                    return null;
                }

                string token = fullname.Substring(index, 16);
                Int64 number = Int64.Parse(token, NumberStyles.HexNumber);
                byte[] array = BitConverter.GetBytes(number);

                Array.Reverse(array);

                return array;
            }
            catch{}

			return null;
		}


		/// <summary>
		/// Holds the static lock for the whole decode and passes the fixed verge value to the
		/// object overload.
		/// </summary>
		internal static byte[] Load(Stream sourceStream)
		{
			byte[] data;

			lock (_lock)
			{
				data = Load(0x61, (object)sourceStream);
			}

			return data;
		}

		/// <summary>
		/// If the locked decode throws for any reason, the object overload is called again without
		/// the lock, using the caller's verge.
		/// </summary>
		internal static byte[] Load(long verge, Stream sourceStream)
		{
			try
			{
				return Load(sourceStream);
			}
			catch
			{
                // In case an old license was used.
				return Load(verge, (object)sourceStream);
			}
		}

		/// <summary>
		/// Header layout: three ignored bytes, then one flag byte, then for encrypted input an
		/// 8-byte IV and an 8-byte key, then the body.
		/// </summary>
		internal static byte[] Load(long verge, object sourceStream)
		{
			Stream source = sourceStream as Stream;
			Stream A = source;
			MemoryStream binaryStreamSource = null;

			int u;
			// Reads and discards the first three header bytes.
			for (u = 1; u < 4; u++)
			{
				source.ReadByte();
			}

			// The stored flag byte is bitwise complemented: a stored 0xF5 gives low bits 0x0A,
			// setting both bit 2 (decrypt) and bit 8 (decompress). At end of stream ReadByte
			// returns -1, which becomes 0xFFFF and complements to 0, so no flag is set.
			ushort cryptOptions = (ushort)source.ReadByte();
			cryptOptions = (ushort)~cryptOptions;

            if ((cryptOptions & 2) != 0)
			{
				DESCryptoServiceProvider cryptProvider = new DESCryptoServiceProvider();

				// IV and key are read directly after the flag byte, eight bytes each.
				byte[] cryptVector = new byte[8];
				source.Read(cryptVector, 0, 8);
				cryptProvider.IV = cryptVector;

				byte[] key = new byte[8];
				source.Read(key, 0, 8);

				bool zeroes = true;
				foreach (byte k in key)
				{
					if (k != 0)
					{
						zeroes = false;
						break;
					}
				}

				// When all eight key bytes are zero, the key is taken from the executing
				// assembly's public key token instead.
				if (zeroes)
				{
					key = _publicKeyTokenOf(Assembly.GetExecutingAssembly());
				}

				cryptProvider.Key = key;

				if (_decryptedStream == null)
				{
					if (_bufferInitialSizeEncrypted == Int32.MaxValue)
					{
						_decryptedStream.Capacity = (int)source.Length;
					}
					else
					{
						_decryptedStream.Capacity = _bufferInitialSizeEncrypted;
					}
				}

				// Rewinds the shared buffer so this call's output is written from its start.
				_decryptedStream.Position = 0;

				using (ICryptoTransform decryptor = cryptProvider.CreateDecryptor())
				{
					int inputBlockSize = decryptor.InputBlockSize;
					int outputBlockSize = decryptor.OutputBlockSize;

					byte[] outputBlockBuffer = new byte[outputBlockSize];
					byte[] inputBlockBuffer = new byte[inputBlockSize];

					// last block is read below
					int index = (int)source.Position;
					// Transforms every full block except the last: with 8-byte blocks, the body
					// starting at 20 and length 44, the loop handles 20 and 28 and stops at 36
					// because 36 + 8 is not below 44.
					for (; index + inputBlockSize < source.Length; index += inputBlockSize)
					{
						source.Read(inputBlockBuffer, 0, inputBlockSize);
						int outputBlockLength = decryptor.TransformBlock(
							inputBlockBuffer,
							0,
							inputBlockSize,
							outputBlockBuffer,
							0);

						_decryptedStream.Write(outputBlockBuffer, 0, outputBlockLength);
					}

					// the last block is not read by the loop above
					// because we transform the last block by the TransformFinalBlock
					// function of the decryptor and need to specify the remaining length
					source.Read(inputBlockBuffer, 0, (int)(source.Length - index));
					// TransformFinalBlock receives the remaining bytes, 8 in the example above,
					// and strips the cipher's padding, PKCS7 by default for this provider.
					byte[] finalBlockData = decryptor.TransformFinalBlock(
						inputBlockBuffer,
						0,
						(int)(source.Length - index));

					_decryptedStream.Write(finalBlockData, 0, finalBlockData.Length);

					// Rewinding and switching A to the decrypted buffer makes decompression read
					// plaintext; without encryption it reads the source from just after the
					// header.
					A = _decryptedStream;
					A.Position = 0;

					binaryStreamSource = _decryptedStream;
				}
			}
            
			if ((cryptOptions & 8) != 0)
			{
				if (_decompressedStream == null)
				{
					if (_bufferInitialSizeUncrypted == Int32.MinValue)
					{
						_decompressedStream.Capacity = (int)A.Length * 2;
					}
					else
					{
						_decompressedStream.Capacity = _bufferInitialSizeUncrypted;
					}
				}

				_decompressedStream.Position = 0;

				// The DeflateStream reads from A's current position, which is either the source
				// after the header or the start of the decrypted buffer.
				DeflateStream deflateStream = new DeflateStream(A, CompressionMode.Decompress);
				int cSize = 1000;
				byte[] buffer = new byte[cSize];
				int cp;
				// Reading continues while a read fills the whole 1000-byte buffer: reads of 1000,
				// 1000 and 500 bytes stop after the third.
				do
				{
					cp = deflateStream.Read(buffer, 0, cSize);
					if (cp > 0)
					{
						_decompressedStream.Write(buffer, 0, cp);
					}
				}
				while (cp >= cSize);

				binaryStreamSource = _decompressedStream;
			}

			// Decompressed output replaces decrypted output here when both flags are set, since
			// binaryStreamSource is reassigned.
			if (binaryStreamSource != null)
			{
				return binaryStreamSource.ToArray();
			}

			// Just a precaution.
			byte[] rawBytes = new byte[source.Length - source.Position];

			// With no flag set, the remaining bytes after the header are read into the array in a
			// single Read call.
			source.Read(rawBytes, 0, rawBytes.Length);

			return rawBytes;
		}
	}
}
