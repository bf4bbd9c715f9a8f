/*
 * Maps a record onto a packed byte layout in declared field order and caches a size that leaves
 * out its final field.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeRecordLayouts
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal unsafe struct NativeRecord
	{
		public static readonly int PayloadSize;
		public ushort FirstWord;
		public ushort SecondWord;
		public fixed byte ReservedBytes[12];
		public ushort ThirdWord;
		public uint FirstDword;
		public Guid Identifier;
		public ushort FourthWord;
		public uint SecondDword;
		public fixed byte PayloadBytes[64];
		public uint ThirdDword;
		public ushort FifthWord;
		public uint FourthDword;
		public byte FirstFlag;
		public byte SecondFlag;
		public fixed ushort FlagsField[1];

		static unsafe NativeRecord()
		{
			// With no padding sizeof is 122 bytes; subtracting 2 drops the trailing one-element
			// ushort FlagsField, leaving 120.
			PayloadSize = sizeof(NativeRecord) - 2;
		}
	}
}
