/*
 * Lays out a tick count followed by a descriptor, packed with no padding, and exposes its byte
 * size.
 */
using System.Runtime.InteropServices;

namespace PackedLayouts
{
    /// <summary>
    /// Pack = 1 puts Header at byte offset 8, directly after the eight-byte Ticks.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct PackedRecord
    {
        /// <summary>
        /// sizeof counts the packed layout, so this equals 8 plus the size of Storage.Descriptor.
        /// </summary>
        public static readonly int RecordSize = sizeof(PackedRecord);

        public long Ticks;

        public Storage.Descriptor Header;
    }
}
