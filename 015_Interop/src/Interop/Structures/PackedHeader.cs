using System;
using System.Runtime.InteropServices;

namespace Interop.Structures
{
    /// <summary>
    /// Pack = 1 removes padding, so every field sits right after the previous one and the in-memory
    /// bytes match the wire layout; changing or reordering fields shifts every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct PackedHeader
    {
        /// <summary>
        /// Computed once from the packed size; sizeof needs the unsafe context.
        /// </summary>
        public static readonly int MaxIndex = sizeof(PackedHeader) - 1;

        public ushort Signature;

        public ushort HeaderSize;

        public fixed byte LeadingBlock[12];

        public ushort Flags;

        public uint Length;

        public Guid Identifier;

        public ushort Version;

        public uint Checksum;

        public fixed byte DataBlock[64];

        public byte Kind;

        public ushort Category;

        public byte Tag;

        public byte Enabled;

        public ushort Offset;

        public ushort Span;

        public byte Mode;

        public byte Option;

        public ushort Count;

        public ushort Stride;

        public ushort Limit;

        public fixed byte TrailingBlock[1];
    }
}
