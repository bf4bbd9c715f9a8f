/*
 * Lays out the same key, info and flag prefix as a single packed struct, followed by inline fixed
 * byte buffers and three reserved bytes, with no padding between fields.
 */
using System.Runtime.InteropServices;

namespace Records
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct PackedRecord
    {
        /// <summary>
        /// Size of the structure in bytes.
        /// </summary>
        public static readonly int RecordSize = sizeof(PackedRecord);

        public long Key;
        public RecordInfo Info;
        public byte FlagA;
        public byte FlagB;
        public byte FlagC;
        public byte FlagD;
        /// <summary>
        /// Fixed buffers are stored inline, so Header, Block, Tag and Flags add 18 + 64 + 4 + 4 =
        /// 90 bytes to RecordSize.
        /// </summary>
        public fixed byte Header[18];
        public fixed byte Block[64];
        public fixed byte Tag[4];
        public fixed byte Flags[4];
        public byte ReservedA;
        public byte ReservedB;
        public byte ReservedC;
    }
}
