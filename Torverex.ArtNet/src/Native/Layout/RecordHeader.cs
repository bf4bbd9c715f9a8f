/*
 * Lays out a gap-free header: an eight-byte timestamp, a kind value, eight reserved bytes and one
 * padding byte. LastIndex is computed once, from sizeof, when the type initializes.
 */
using System;
using System.Runtime.InteropServices;

namespace Native.Layout
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct RecordHeader
    {
        [StructLayout(LayoutKind.Sequential, Size = 1)]
        [System.Runtime.CompilerServices.UnsafeValueType]
        public struct InlineBytes1
        {
            public Byte FixedElementField;
        }

        public static readonly Int32 LastIndex;

        public Int64 Timestamp;

        public RecordKind Kind;

        public Byte Reserved1;
        public Byte Reserved2;
        public Byte Reserved3;
        public Byte Reserved4;
        public Byte Reserved5;
        public Byte Reserved6;
        public Byte Reserved7;
        public Byte Reserved8;

        public InlineBytes1 Padding;

        static unsafe RecordHeader()
        {
            // With Pack = 1, sizeof counts every field with no gaps, so subtracting one gives the
            // zero-based offset of the final byte.
            LastIndex = sizeof(RecordHeader) - 1;
        }
    }
}
