using System;
using System.Buffers.Binary;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace NativeRecordLayouts
{
    /// <summary>
    /// Pack 1 leaves no padding, so sizeof is the plain sum of field sizes and matches the wire
    /// layout byte for byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 0x1)]
    unsafe internal struct AcnPacket
    {
        public static readonly int PayloadLength;

	    public ushort Version;
	    public ushort Kind;
	    public fixed byte Reserved[12];

	    public ushort Flags;

	    public uint Sequence;

	    public Guid SessionId;

	    public ushort Port;

	    public uint Timestamp;

	    public fixed byte Payload[64];

	    public uint Checksum;

	    public ushort Count;

	    public uint Offset;

	    public byte Priority;

	    public byte Channel;

	    public fixed ushort Trailer[1];

        static AcnPacket()
        {
            // 122 bytes in all minus the two-byte Trailer, the last field, gives 120.
            PayloadLength = sizeof(AcnPacket) - 2;
        }
    }
}
