// ReSharper disable once CheckNamespace
namespace Torverex.Modbus.Modbus
{
    internal static class ModbusHelper
    {
        /// <summary>
        /// Reads two bytes from index as a big-endian value, so bytes 0x12, 0x34 give 0x1234.
        /// Returns false, with value 0, when data is null or fewer than two bytes remain after
        /// index.
        /// </summary>
        public static bool GetUShort(byte[] data, int index, out ushort value)
        {
            value = 0;
            if (data == null || index < 0 || index > data.Length - 2)
            {
                return false;
            }

            value = (ushort)((data[index] << 8) + data[index + 1]);
            return true;
        }

        /// <summary>
        /// Requires four bytes from index before it reads.
        /// </summary>
        public static bool GetUint(byte[] data, int index, out ushort value)
        {
            value = 0;
            if (data == null || index < 0 || index > data.Length - 4)
            {
                return false;
            }

            value = (ushort)((data[index] << 8) + data[index + 1]);
            return true;
        }
    }
}
