/*
 * Lays out a long key, a RecordInfo and four single-byte flags with no padding between fields.
 */
using System.Runtime.InteropServices;

namespace CompactRecords
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct CompactRecord
    {
        /// <summary>
        /// With Pack = 1, this equals the sum of the field sizes.
        /// </summary>
        public static readonly int RecordSize = sizeof(CompactRecord);

        public long Key;
        public RecordInfo Info;
        public byte FlagA;
        public byte FlagB;
        public byte FlagC;
        public byte FlagD;
    }
}
