/*
 * Holds one 16-bit register word for an address as separate high and low bytes. The parsers fill
 * it through WordValue, and consumers can read it back whole or byte by byte.
 */
namespace Torverex.Modbus.Commands
{
    class ModbusWordValue
    {
        public ushort Address;
        public byte LowByte;
        public byte HighByte;

        public ModbusWordValue(ushort address)
        {
            Address = address;
            LowByte = 0;
            HighByte = 0;
        }

        public ushort WordValue
        {
            // A high byte of 0x12 and a low byte of 0x34 give 0x1234; the setter splits a word the
            // same way.
            get => (ushort)(LowByte + ((HighByte << 8) & 0xff00));
            set
            {
                LowByte = (byte)(value & 0xff);
                HighByte  = (byte)((value >> 8) & 0xff);
            }
        }

        /// <summary>
        /// Any mapping other than High returns the low byte.
        /// </summary>
        public byte GetByteValue(HighLow byteMapping)
        {
            if (byteMapping == HighLow.High)
            {
                return HighByte;
            }

            return LowByte;
        }
    }
}
