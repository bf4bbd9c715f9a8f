/*
 * Lays out a packed byte-for-byte packet header, with fixed inline arrays and a one-element
 * Universes array at the end, and works out once, in the static constructor, the length of
 * everything before that array.
 */
using System;
using System.Buffers.Binary;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace NativeRecordLayouts
{
    /// <summary>
    /// Pack of one leaves no padding between fields, so sizeof equals the summed field widths.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 0x1)]
    unsafe internal struct AcnPacket
    {
        public static readonly int PayloadLength;

	    public ushort PreambleSize;
	    public ushort PostambleSize;
	    public fixed byte AcnPacketIdentifier[12];

	    public ushort RootFlagsAndLength;

	    public uint RootVector;

	    public Guid Cid;

	    public ushort FramingFlagsAndLength;

	    public uint FramingVector;

	    public fixed byte SourceName[64];

	    public uint Reserved;

	    public ushort DiscoveryFlagsAndLength;

	    public uint DiscoveryVector;

	    public byte Page;

	    public byte LastPage;

	    public fixed ushort Universes[1];

        static AcnPacket()
        {
            // 122 bytes in all minus the two-byte Universes field, the last one, gives 120.
            PayloadLength = sizeof(AcnPacket) - 2;
        }
    }
}
