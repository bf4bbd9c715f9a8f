using System;
using System.Runtime.InteropServices;

namespace NativeHeaderLayouts
{
	/// <summary>
	/// Pack = 1 removes all padding, so fields sit back to back and StructSize is 49 bytes,
	/// matching the wire layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal unsafe struct NativeHeader
	{
		public static readonly int StructSize;
		public ushort FirstWord;
		public ushort SecondWord;
		public fixed byte HeaderBytes[12];
		public ushort ThirdWord;
		public uint FirstDword;
		public Guid Identifier;
		public ushort FourthWord;
		public uint SecondDword;
		public byte Marker;
		public ushort FifthWord;
		public ushort SixthWord;

		static unsafe NativeHeader()
		{
			StructSize = sizeof(NativeHeader);
		}
	}
}
