/*
 * Computes and checks the Modbus RTU CRC-16 (initial value 0xFFFF, reflected polynomial 0xA001)
 * and strips the framing from RTU frames. The CRC is returned byte-swapped, so it can be compared
 * with the two trailing frame bytes read as high then low.
 */
using System;

namespace Torverex.Modbus.Modbus
{
    internal class ModbusRtuCrc
    {
        public static ushort CalcPduCrc(byte[] pduData, int length = -1)
        {
            ushort crc = 0xFFFF;

            int len;
            // A length of zero or less, or one not shorter than the array, means the whole array
            // is used.
            if (length > 0 && length < pduData.Length)
            {
                len = length;
            }
            else
            {
                len = pduData.Length;
            }

            for (var i = 0; i < len; ++i)
            {
                crc ^= pduData[i];

                for (var j = 8; j != 0; j--)
                {
                    if ((crc & 0x0001) != 0)
                    {
                        crc >>= 1;
                        crc ^= 0xA001;
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
            }

            // For example, a register value of 0x1234 is returned as 0x3412, because the low byte
            // is sent first.
            return (ushort)((((crc & 0xFF) << 8) | ((crc & 0xFF00) >> 8)));
        }

        public static bool CheckPduCrcFrame(byte[] rtuData)
        {
            if (rtuData == null || rtuData.Length < 4)
            {
                return false;
            }

            var crcIndex = rtuData.Length - 2;
            var data = new byte[crcIndex];
            Array.Copy(rtuData, 0, data, 0, crcIndex);

            ushort crc2 = CalcPduCrc(data);
            ushort sendCrc = (ushort) (rtuData[rtuData.Length -1] + (rtuData[rtuData.Length - 2] << 8));

            return crc2 == sendCrc;
        }

        public static byte [] RemoveBusIdAndCrcFromRtuFrame(byte [] rtuData)
        {
            if (rtuData == null || rtuData.Length < 4)
            {
                return new byte[0];
            }

            // Drops the leading bus id byte and the two CRC bytes, so an 8-byte frame yields 5
            // bytes.
            var len = rtuData.Length -3;
            var data = new byte[len];
            Array.Copy(rtuData, 1, data, 0, len);

            return data;
        }
    }
}
