/*
 * Maps a header onto a packed byte layout in declared field order, caching its total size once
 * when the type loads.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeHeaderLayouts
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal unsafe struct NativeHeader
	{
		public static readonly int StructSize;
		public ushort PreambleSize;
		public ushort PostambleSize;
		public fixed byte AcnPacketIdentifier[12];
		public ushort RootFlagsAndLength;
		public uint RootVector;
		public Guid Cid;
		public ushort FramingFlagsAndLength;
		public uint FramingVector;
		public byte SequenceNumber;
		public ushort SynchronizationAddress;
		public ushort Reserved;

		static unsafe NativeHeader()
		{
			// Pack = 1 leaves no padding, so the field sizes 2+2+12+2+4+16+2+4+1+2+2 give 49
			// bytes.
			StructSize = sizeof(NativeHeader);
		}
	}
}
