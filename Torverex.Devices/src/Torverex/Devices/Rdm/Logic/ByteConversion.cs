using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace Torverex.Devices.Rdm.Logic
{
	/// <summary>
	/// Byte helpers of the RDM code. GetBytes writes the low bytes of a value most significant
	/// byte first (wire order), and the To* readers read most significant byte first as well, as
	/// their callers expect (they pass wire bytes in order, e.g. checksum high byte first).
	/// </summary>
	internal static class ByteConversion
	{
		/// <summary>
		/// Writes the <paramref name="count"/> low bytes of the value into the start of the array,
		/// most significant byte first.
		/// </summary>
		public static void GetBytes(long value, byte[] destination, int count)
		{
			for (int i = 0; i < count; i++)
				destination[i] = (byte)(value >> (8 * (count - 1 - i)));
		}

		public static short ToInt16(this byte[] value, int startIndex) => System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(value.AsSpan(startIndex));

		public static ushort ToUInt16(this byte[] value, int startIndex) => System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(value.AsSpan(startIndex));

		public static int ToInt32(this byte[] value, int startIndex) => System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(value.AsSpan(startIndex));

		public static uint ToUInt32(this byte[] value, int startIndex) => System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(value.AsSpan(startIndex));

		public static long ToInt64(this byte[] value, int startIndex) => System.Buffers.Binary.BinaryPrimitives.ReadInt64BigEndian(value.AsSpan(startIndex));

		/// <summary>
		/// Reads the text up to the first zero byte as ASCII.
		/// </summary>
		public static string ByteArrayToString(this byte[] data)
		{
			if (data == null)
				return string.Empty;
			int length = Array.IndexOf(data, (byte)0);
			return Encoding.ASCII.GetString(data, 0, length < 0 ? data.Length : length);
		}

		public static byte[] StringToByteArray(string text) => text == null ? new byte[0] : Encoding.ASCII.GetBytes(text);

		public static byte[] SubArray(this byte[] data, int index, int length)
		{
			var result = new byte[length];
			Array.Copy(data, index, result, 0, length);
			return result;
		}

		public static BitArray ToBitArray(byte[] data) => new BitArray(data);

		/// <summary>
		/// The value with its bytes in reverse order.
		/// </summary>
		public static ushort ReverseBytes(this ushort value) => System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(value);

		public static uint ReverseBytes(this uint value) => System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(value);

		/// <summary>
		/// Lays the structure out as in memory (sequential, packed); multi byte fields stay in
		/// host order.
		/// </summary>
		public static byte[] StructureToBytes(this object structure)
		{
			int size = Marshal.SizeOf(structure);
			var result = new byte[size];
			IntPtr buffer = Marshal.AllocHGlobal(size);
			try
			{
				Marshal.StructureToPtr(structure, buffer, false);
				Marshal.Copy(buffer, result, 0, size);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
			return result;
		}

		/// <summary>
		/// Reads a structure from the start of the bytes; missing bytes read as zero.
		/// </summary>
		public static T ReadStructFromBytes<T>(this byte[] data) where T : struct
		{
			int size = Marshal.SizeOf(typeof(T));
			IntPtr buffer = Marshal.AllocHGlobal(size);
			try
			{
				var bytes = new byte[size];
				Array.Copy(data, bytes, Math.Min(size, data.Length));
				Marshal.Copy(bytes, 0, buffer, size);
				return Marshal.PtrToStructure<T>(buffer);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}
}
