/*
 * Lays out a packet header as one struct whose fields sit back to back in declaration order, with
 * no padding.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.Structures
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct PackedHeader
    {
        /// <summary>
        /// Offset of the struct's last byte; sizeof counts the one-byte PropertyValues buffer, so
        /// that byte sits at MaxIndex.
        /// </summary>
        public static readonly int MaxIndex = sizeof(PackedHeader) - 1;

        public ushort PreambleSize;

        public ushort PostambleSize;

        /// <summary>
        /// Fixed buffers are stored inline, which requires the unsafe struct.
        /// </summary>
        public fixed byte AcnPacketIdentifier[12];

        public ushort RootFlagsAndLength;

        public uint RootVector;

        public Guid Cid;

        public ushort FramingFlagsAndLength;

        public uint FramingVector;

        public fixed byte SourceName[64];

        public byte Priority;

        /// <summary>
        /// Pack = 1 places this ushort directly after the single Priority byte.
        /// </summary>
        public ushort SynchronizationAddress;

        public byte SequenceNumber;

        public byte Options;

        public ushort Universe;

        public ushort DmpFlagsAndLength;

        public byte DmpVector;

        public byte AddressTypeAndDataType;

        public ushort FirstPropertyAddress;

        public ushort AddressIncrement;

        public ushort PropertyValueCount;

        public fixed byte PropertyValues[1];
    }
}
