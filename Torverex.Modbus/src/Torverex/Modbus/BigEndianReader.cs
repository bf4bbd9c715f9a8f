namespace Torverex.Modbus
{
    /// <summary>
    /// Reads big-endian words. Both methods return false with output 0 for a null array or an index
    /// outside the range.
    /// </summary>
    internal static class BigEndianReader
    {
        public static bool TryGetUInt16(byte[] ce, int index, out ushort output)
        {
            output = 0;
            if (ce == null || index < 0 || (index > ce.Length - 2)) return false;
            output = (ushort)((ce[index] << 8) + ce[index + 1]);
            return true;
        }

        /// <summary>
        /// Requires four bytes from index but returns only the first two, e.g. 12 34 56 78 gives
        /// 0x1234.
        /// </summary>
        public static bool TryGetHighWord(byte[] ce, int index, out ushort output)
        {
            output = 0;
            if (ce == null || index < 0 || (index > ce.Length - 4)) return false;
            output = (ushort)((ce[index] << 8) + ce[index + 1]);
            return true;
        }
    }
}
