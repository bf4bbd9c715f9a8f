/*
 * Lays out a gap-free packet header: timestamp, kind, six reserved bytes, two addresses, port,
 * flags and seven padding bytes. RecordSize comes from sizeof at type initialization, so it tracks
 * the layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Network.Packets
{
    using Torverex.Devices.Net;

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct PacketHeader
    {
        // Pad 7

        [StructLayout(LayoutKind.Sequential, Size = 7)]
        [System.Runtime.CompilerServices.UnsafeValueType]
        public struct InlineBytes7
        {
            public Byte FixedElementField;
        }

        public static readonly Int32 RecordSize;

        public Int64 Timestamp;

        public RecordKind Kind;

        public Byte Reserved1;
        public Byte Reserved2;
        public Byte Reserved3;
        public Byte Reserved4;
        public Byte Reserved5;
        public Byte Reserved6;

        public InAddr SourceAddress;
        public InAddr DestinationAddress;
        public UInt16 Port; // Port
        public Byte Flags;
        public InlineBytes7 Padding; // Filler

        static unsafe PacketHeader()
        {
            RecordSize = sizeof(PacketHeader);
        }
    }
}
