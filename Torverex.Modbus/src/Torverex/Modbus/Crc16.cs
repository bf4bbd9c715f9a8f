using System;

namespace Torverex.Modbus
{
    internal sealed class Crc16
    {
        #region Public Methods

        /// <summary>
        /// CRC-16 with start value 0xFFFF and reflected polynomial 0xA001. A count that is zero,
        /// negative or beyond the array length means the whole array. A null array throws.
        /// </summary>
        public static ushort Compute(byte[] a, int count = -1)
        {
            ushort val = 0xFF_FF;
            int c = (count <= 0 || count > a.Length) ? a.Length : count;
            for (int i = 0; i < c; i++)
            {
                val = (ushort)(val ^ a[i]);
                for (int j = 8; j != 0; j--)
                {
                    if ((val & 0x0001) != 0)
                    {
                        //食谱为0xA001，低次位在前，与书上相反
                        val >>= 1;
                        val ^= 0xA001;
                    }
                    else
                    {
                        val >>= 1;
                    }
                }
            }
            // The bytes are swapped so that the high byte of the result is the CRC byte sent first
            // in the frame, which is what Check compares against.
            return (ushort)(((val & 0xFF) << 8) | ((val & 0xFF00) >> 8));
        }

        public static bool Check(byte[] bytes)
        {
            // Needs at least four bytes, where the last two are the CRC and everything before them
            // is checked.
            if (bytes == null || bytes.Length < 4) return false;

            var countForCrc = bytes.Length - 2;
            var valsForCrc = new byte[countForCrc];
            Array.Copy(bytes, 0, valsForCrc, 0, countForCrc);

            var crc = Compute(valsForCrc, -1);
            //CRC16相关规定规定，在通过网络传输时，必须高位在前，低位在后。但在进行校验时必须把高低位进行调换。
            ushort final = (ushort)(bytes[bytes.Length - 1] + (bytes[bytes.Length - 2] << 8));
            return crc == final;
        }

        /// <summary>
        /// Drops the first byte and the two trailing CRC bytes, so a 7-byte frame yields 4 bytes.
        /// Under four bytes gives an empty array.
        /// </summary>
        public static byte[] ExtractData(byte[] a)
        {
            if (a == null || a.Length < 4) return new byte[0];
            int n = a.Length - 3;
            var valsForCrc = new byte[n];
            Array.Copy(a, 1, valsForCrc, 0, n);
            return valsForCrc;
        }

        #endregion Public Methods
    }
}
