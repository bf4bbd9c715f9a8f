using System.Buffers.Binary;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Byte order helpers for network (big-endian) values.
    /// </summary>
    public static class ByteOrderExtension
    {
        /// <summary>
        /// Returns the value with its two bytes swapped.
        /// </summary>
        public static ushort ReverseBytes(ushort value)
        {
            return BinaryPrimitives.ReverseEndianness(value);
        }

        /// <summary>
        /// Swaps the two bytes of the value in place.
        /// </summary>
        public static void SwapEndian(ref ushort value)
        {
            value = ReverseBytes(value);
        }
    }
}
