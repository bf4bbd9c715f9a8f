/*
 * Converts between big-endian byte sequences and integers, integer arrays, marshalled structures
 * and ASCII strings for RDM message handling. The scalar readers choose their width from the bytes
 * left after the offset and return zero for widths they do not support. The array readers cut the
 * input into fixed-size chunks with CopyToByteArray and pass each chunk to a scalar reader. The
 * GetBytes family is the inverse and writes into a buffer the caller supplies. Every method is
 * static and keeps no state.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Torverex.Base.Utils;
using A;

namespace Torverex.Devices.Rdm
{
	internal static class RdmMessageHelper
	{
		/// <summary>
		/// Plain sum of byte values; a null array gives 0.
		/// </summary>
		public static int ByteSum(byte[] arr)
		{
			int intSum = 0;
			if (arr != null)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					intSum += arr[i];
				}
			}
			return intSum;
		}

		/// <summary>
		/// Reads big-endian. The switch is on data.Length - offset, so the byte count read is
		/// the bytes remaining from offset: e.g. a 2-byte array with
		/// offset 0 gives {0x12,0x34} -&gt; 0x1234. Totals outside 1..8 give 0.
		/// </summary>
		public static long ByteTrans(byte[] data, int offset = 0)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", KAE.H(9187));
			}
			// Every byte from offset to the end is read, so a caller that wants fewer bytes must
			// slice first, as the array helpers do. An offset at or past the end gives a count of
			// zero or less and returns 0. With eight bytes the first byte lands in the sign bit,
			// so {0xFF,0,0,0,0,0,0,0x01} comes back negative.
			return (data.Length - offset) switch
			{
				1 => data[offset], 
				2 => ((long)data[offset] << 8) | data[offset + 1], 
				3 => ((long)data[offset] << 16) | ((long)data[offset + 1] << 8) | data[offset + 2], 
				4 => ((long)data[offset] << 24) | ((long)data[offset + 1] << 16) | ((long)data[offset + 2] << 8) | data[offset + 3], 
				5 => ((long)data[offset] << 32) | ((long)data[offset + 1] << 24) | ((long)data[offset + 2] << 16) | ((long)data[offset + 3] << 8) | data[offset + 4], 
				6 => ((long)data[offset] << 40) | ((long)data[offset + 1] << 32) | ((long)data[offset + 2] << 24) | ((long)data[offset + 3] << 16) | ((long)data[offset + 4] << 8) | data[offset + 5], 
				7 => ((long)data[offset] << 48) | ((long)data[offset + 1] << 40) | ((long)data[offset + 2] << 32) | ((long)data[offset + 3] << 24) | ((long)data[offset + 4] << 16) | ((long)data[offset + 5] << 8) | data[offset + 6], 
				8 => ((long)data[offset] << 56) | ((long)data[offset + 1] << 48) | ((long)data[offset + 2] << 40) | ((long)data[offset + 3] << 32) | ((long)data[offset + 4] << 24) | ((long)data[offset + 5] << 16) | ((long)data[offset + 6] << 8) | data[offset + 7], 
				_ => 0L, 
			};
		}

		public static ulong UByteTrans(byte[] data, int offset = 0)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", KAE.H(9187));
			}
			// Works like ByteTrans but never goes negative: eight 0xFF bytes give ulong.MaxValue.
			return (data.Length - offset) switch
			{
				1 => data[offset], 
				2 => ((ulong)data[offset] << 8) | data[offset + 1], 
				3 => ((ulong)data[offset] << 16) | ((ulong)data[offset + 1] << 8) | data[offset + 2], 
				4 => ((ulong)data[offset] << 24) | ((ulong)data[offset + 1] << 16) | ((ulong)data[offset + 2] << 8) | data[offset + 3], 
				5 => ((ulong)data[offset] << 32) | ((ulong)data[offset + 1] << 24) | ((ulong)data[offset + 2] << 16) | ((ulong)data[offset + 3] << 8) | data[offset + 4], 
				6 => ((ulong)data[offset] << 40) | ((ulong)data[offset + 1] << 32) | ((ulong)data[offset + 2] << 24) | ((ulong)data[offset + 3] << 16) | ((ulong)data[offset + 4] << 8) | data[offset + 5], 
				7 => ((ulong)data[offset] << 48) | ((ulong)data[offset + 1] << 40) | ((ulong)data[offset + 2] << 32) | ((ulong)data[offset + 3] << 24) | ((ulong)data[offset + 4] << 16) | ((ulong)data[offset + 5] << 8) | data[offset + 6], 
				8 => ((ulong)data[offset] << 56) | ((ulong)data[offset + 1] << 48) | ((ulong)data[offset + 2] << 40) | ((ulong)data[offset + 3] << 32) | ((ulong)data[offset + 4] << 24) | ((ulong)data[offset + 5] << 16) | ((ulong)data[offset + 6] << 8) | data[offset + 7], 
				_ => 0uL, 
			};
		}

		/// <summary>
		/// Four bytes with the top bit set give a negative int, e.g. {0xFF,0xFF,0xFF,0xFE} -&gt;
		/// -2.
		/// </summary>
		public static int IntTrans(byte[] data, int offset = 0)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", KAE.H(9187));
			}
			// Widths below four are always non-negative, e.g. {0x80,0x00,0x00} gives 8388608.
			return (data.Length - offset) switch
			{
				1 => data[offset], 
				2 => (data[offset] << 8) | data[offset + 1], 
				3 => (data[offset] << 16) | (data[offset + 1] << 8) | data[offset + 2], 
				4 => (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3], 
				_ => 0, 
			};
		}

		public static uint BitTrans(byte[] data, int offset = 0)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", KAE.H(9187));
			}
			// SetAdditionalControllerAttributes uses this to turn a UID's DeviceID bytes into a
			// uint, e.g. {0x00,0x00,0x01,0x02} gives 258 and four 0xFF bytes give 4294967295.
			return (data.Length - offset) switch
			{
				1 => data[offset], 
				2 => ((uint)data[offset] << 8) | data[offset + 1], 
				3 => ((uint)data[offset] << 16) | ((uint)data[offset + 1] << 8) | data[offset + 2], 
				4 => ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3], 
				_ => 0u, 
			};
		}

		/// <summary>
		/// A single byte is returned unsigned (0..255); only two bytes can produce a negative
		/// value.
		/// </summary>
		public static short ByteMyTrans(byte[] data, int offset = 0)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", KAE.H(9187));
			}
			// The two-byte cast wraps into the signed range, e.g. {0x80,0x00} gives -32768 and
			// {0xFF,0xFE} gives -2.
			return (data.Length - offset) switch
			{
				1 => data[offset], 
				2 => (short)((data[offset] << 8) | data[offset + 1]), 
				_ => 0, 
			};
		}

		public static ushort UByteMyTrans(byte[] data, int offset = 0)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", KAE.H(9187));
			}
			// The checksum checks use this to read a two-byte big-endian checksum, e.g.
			// {0x0F,0xA0} gives 4000 and {0xFF,0xFF} gives 65535.
			return (data.Length - offset) switch
			{
				1 => data[offset], 
				2 => (ushort)((data[offset] << 8) | data[offset + 1]), 
				_ => 0, 
			};
		}

		public static ushort[] UByteTo16Array(byte[] data)
		{
			// A trailing odd byte is ignored, e.g. 5 bytes give 2 values.
			int length = data.Length / 2;
			ushort[] dspParameters = new ushort[length];
			for (int i = 0; i < length; i++)
			{
				// Each pair is copied into its own two-byte array so that the length-driven switch
				// reads exactly two bytes. Passing the whole array would make it read everything
				// that remains.
				dspParameters[i] = UByteMyTrans(CopyToByteArray(data, i * 2, 2), 0);
			}
			return dspParameters;
		}

		public static short[] ByteTo16Array(byte[] data)
		{
			int length = data.Length / 2;
			short[] dspParameters = new short[length];
			for (int i = 0; i < length; i++)
			{
				// Signed counterpart of UByteTo16Array, e.g. {0x00,0x05,0xFF,0xFE} gives {5,-2}.
				dspParameters[i] = ByteMyTrans(CopyToByteArray(data, i * 2, 2), 0);
			}
			return dspParameters;
		}

		public static int[] ByteTo32Array(byte[] data)
		{
			// Trailing bytes beyond a multiple of four are ignored.
			int length = data.Length / 4;
			int[] dspParameters = new int[length];
			for (int i = 0; i < length; i++)
			{
				// Each four-byte slice goes through IntTrans, so
				// {0xFF,0xFF,0xFF,0xFF,0x00,0x00,0x00,0x01} gives {-1,1}.
				dspParameters[i] = IntTrans(CopyToByteArray(data, i * 4, 4), 0);
			}
			return dspParameters;
		}

		public static uint[] ByteToU32Array(byte[] data)
		{
			int length = data.Length / 4;
			uint[] dspParameters = new uint[length];
			for (int i = 0; i < length; i++)
			{
				// Unsigned version: the same eight bytes give {4294967295,1}.
				dspParameters[i] = BitTrans(CopyToByteArray(data, i * 4, 4), 0);
			}
			return dspParameters;
		}

		public static BitArray ByteToBooleanArray(byte[] byteArray)
		{
			// One bit per byte: any non-zero byte becomes true.
			BitArray bitArray = new BitArray(byteArray.Length);
			for (int i = 0; i < byteArray.Length; i++)
			{
				bitArray[i] = Convert.ToBoolean(byteArray[i]);
			}
			return bitArray;
		}

		public static void GetBytes(long value, byte[] data, int length = 8)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", KAE.H(13416));
			}
			// The check only ensures that data can hold length bytes. Bytes at index length and
			// beyond are left as they were.
			if (data.Length < length)
			{
				throw new ArgumentException(KAE.H(13356), KAE.H(13403));
			}
			// Writes the low length bytes of value big-endian into data[0..length-1], e.g. 0x1234
			// with length 2 -> {0x12,0x34}; higher bytes are dropped.
			for (int i = length - 1; i >= 0; i--)
			{
				data[length - 1 - i] = (byte)((value >> (i * 8)) & 0xFF);
			}
		}

		public static void GetU64bitBytes(ulong value, byte[] data, int length = 8)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", KAE.H(13416));
			}
			if (data.Length < length)
			{
				throw new ArgumentException(KAE.H(13356), KAE.H(13403));
			}
			// Uses the same layout as GetBytes(long). A length below 8 keeps only the low bytes,
			// e.g. 0x0102030405 with length 3 writes {0x03,0x04,0x05}.
			for (int i = length - 1; i >= 0; i--)
			{
				data[length - 1 - i] = (byte)((value >> (i * 8)) & 0xFF);
			}
		}

		public static void GetBytes(int value, byte[] data, int length = 4)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", KAE.H(13416));
			}
			if (data.Length < length)
			{
				throw new ArgumentException(KAE.H(13356), KAE.H(13403));
			}
			for (int i = length - 1; i >= 0; i--)
			{
				// A negative value keeps its two's-complement bytes, e.g. -2 with length 4 writes
				// {0xFF,0xFF,0xFF,0xFE}, which IntTrans reads back as -2.
				data[length - 1 - i] = (byte)((value >> (i * 8)) & 0xFF);
			}
		}

		public static void GetU32bitBytes(uint value, byte[] data, int length = 4)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", KAE.H(13416));
			}
			if (data.Length < length)
			{
				throw new ArgumentException(KAE.H(13356), KAE.H(13403));
			}
			for (int i = length - 1; i >= 0; i--)
			{
				data[length - 1 - i] = (byte)((value >> (i * 8)) & 0xFF);
			}
		}

		public static void GetBytes(short value, byte[] data, int length = 2)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", KAE.H(13416));
			}
			if (data.Length < length)
			{
				throw new ArgumentException(KAE.H(13356), KAE.H(13403));
			}
			for (int i = length - 1; i >= 0; i--)
			{
				// The short is sign-extended before shifting, so -2 with length 2 writes
				// {0xFF,0xFE}.
				data[length - 1 - i] = (byte)((value >> (i * 8)) & 0xFF);
			}
		}

		public static void GetU16bitBytes(ushort value, byte[] data, int length = 2)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", KAE.H(13416));
			}
			if (data.Length < length)
			{
				throw new ArgumentException(KAE.H(13356), KAE.H(13403));
			}
			for (int i = length - 1; i >= 0; i--)
			{
				// RdmCheckSumBytes uses this with length 2 to emit its checksum big-endian, e.g.
				// 4000 becomes {0x0F,0xA0}.
				data[length - 1 - i] = (byte)((value >> (i * 8)) & 0xFF);
			}
		}

		public static byte[] StructureToByte<T>(T obj)
		{
			// Uses the marshalled size of T, which can differ from its managed size.
			int length = Marshal.SizeOf(typeof(T));
			byte[] structBytes = new byte[length];
			// The array is pinned so that StructureToPtr can write straight into the managed
			// buffer through its address. Without the pin the garbage collector could move it
			// during the write.
			GCHandle handle = GCHandle.Alloc(structBytes, GCHandleType.Pinned);
			try
			{
				Marshal.StructureToPtr(obj, handle.AddrOfPinnedObject(), fDeleteOld: false);
				return structBytes;
			}
			finally
			{
				// Runs in finally so the pin is released even if marshalling throws.
				handle.Free();
			}
		}

		public static T ByteToStructure<T>(byte[] dataBuffer)
		{
			GCHandle handle = GCHandle.Alloc(dataBuffer, GCHandleType.Pinned);
			// PtrToStructure reads Marshal.SizeOf(T) bytes, so the buffer must be at least that
			// long.
			T result = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
			// The pin is released once the structure has been read from the buffer.
			handle.Free();
			return result;
		}

		public static byte[] StringToByte(string str)
		{
			ASCIIEncoding asciiEncoding = new ASCIIEncoding();
			// ASCIIEncoding replaces any character outside 0..127 with '?', so such text does not
			// round-trip through ByteToString.
			return asciiEncoding.GetBytes(str);
		}

		public static string ByteToString(byte[] data)
		{
			// Truncates at the first NUL and XML-escapes only in that case; a string without a NUL
			// comes back unescaped.
			string strmsg = Encoding.ASCII.GetString(data);
			int index = strmsg.IndexOf('\0');
			if (index != -1)
			{
				strmsg = SecurityElement.Escape(strmsg.Substring(0, index));
			}
			return strmsg;
		}

		public static byte[] CopyToByteArray(byte[] source, int offset, int length)
		{
			// Negative offsets and lengths are rejected before the bounds check, which compares
			// only their sum.
			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException("offset");
			}
			if (length < 0)
			{
				throw new ArgumentOutOfRangeException("length");
			}
			// Ensures offset + length stays within source before copying.
			if (source.Length < offset + length)
			{
				throw new ArgumentOutOfRangeException("offset;length", KAE.H(13477));
			}
			byte[] bytes = new byte[length];
			// Returns a fresh array, so the caller can change the slice without touching source.
			Buffer.BlockCopy(source, offset, bytes, 0, length);
			return bytes;
		}
	}
}
