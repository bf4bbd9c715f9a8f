/*
 * Defines a byte-packed, fixed-size record for unmanaged memory with no padding between fields,
 * and works out its last byte offset once in the static constructor.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.Layouts
{
    /// <summary>
    /// Pack = 1 removes all padding, so the fields sit back to back and the record is 126 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct LayoutRecord
    {
        public static readonly int MaxIndex;

        public ushort FirstWord;

        public ushort SecondWord;

        public fixed byte Payload[12];

        public ushort ThirdWord;

        public uint Counter;

        public Guid Identifier;

        public ushort Flags;

        public uint Length;

        public fixed byte Body[64];

        public byte FirstByte;

        public ushort FourthWord;

        public byte SecondByte;

        public byte ThirdByte;

        public ushort FifthWord;

        public ushort SixthWord;

        public byte FourthByte;

        public byte FifthByte;

        public ushort SeventhWord;

        public ushort EighthWord;

        public ushort NinthWord;

        public fixed byte Tail[1];

        static LayoutRecord()
        {
            // With a 126-byte size, MaxIndex is 125, the offset of Tail[0], the last byte.
            LayoutRecord.MaxIndex = sizeof(LayoutRecord) - 1;
        }
    }
}
