/*
 * Reports the host byte order, cached once from BitConverter, and reverses the byte order of 16-,
 * 32- and 64-bit integers. Callers use it to put values into big-endian order on little-endian
 * hosts.
 */
using System;

namespace Torverex.Devices.Rdm.Logic
{
	public class RdmEndian
	{
		private static readonly bool isLittleEndian;

		static RdmEndian()
		{
			isLittleEndian = BitConverter.IsLittleEndian;
		}

		public static bool IsBigEndian
		{
			get { return !IsLittleEndian; }
		}
		public static bool IsLittleEndian
		{
			get { return isLittleEndian; }
		}

		public static short SwapInt16(short value)
		{
			var bytes = BitConverter.GetBytes(value);
			Array.Reverse(bytes);
			return BitConverter.ToInt16(bytes, 0);
		}
		public static ushort SwapUInt16(ushort value)
		{
			// Reversing the bytes works on either host order, e.g. 0x1234 becomes 0x3412, and
			// swapping twice gives back the original value.
			var bytes = BitConverter.GetBytes(value);
			Array.Reverse(bytes);
			return BitConverter.ToUInt16(bytes, 0);
		}
		public static int SwapInt32(int value)
		{
			var bytes = BitConverter.GetBytes(value);
			Array.Reverse(bytes);
			return BitConverter.ToInt32(bytes, 0);
		}
		public static uint SwapUInt32(uint value)
		{
			var bytes = BitConverter.GetBytes(value);
			Array.Reverse(bytes);
			return BitConverter.ToUInt32(bytes, 0);
		}
		public static ulong SwapUInt64(ulong longValue)
		{
			var bytes = BitConverter.GetBytes(longValue);
			Array.Reverse(bytes);
			return BitConverter.ToUInt64(bytes, 0);
		}
	}
}
