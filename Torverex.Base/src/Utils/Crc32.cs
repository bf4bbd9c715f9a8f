namespace Torverex.Base.Utils
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320, initial value and final XOR
    /// 0xFFFFFFFF) of a byte array, as the DMX snapshot hashes use it.
    /// </summary>
    public static class Crc32
    {
        private static readonly uint[] Table = CreateTable();

        /// <summary>
        /// The checksum of <paramref name="data"/>; "123456789" gives 0xCBF43926.
        /// </summary>
        public static int Compute(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = 0; i < data.Length; i++)
            {
                crc = Table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }

            return (int)~crc;
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }

                table[n] = c;
            }

            return table;
        }
    }
}
