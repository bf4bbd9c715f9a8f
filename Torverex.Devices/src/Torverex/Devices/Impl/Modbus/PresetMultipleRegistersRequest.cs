using System;

namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Write Multiple Registers request for Modbus.
    /// </summary>
    internal sealed class PresetMultipleRegistersRequest : ModbusRequest
    {
        private readonly ushort startAddress;

        private readonly ushort[] registerValues;

        public PresetMultipleRegistersRequest(ushort startAddress, ushort[] registerValues) : base(
            ModbusFunctionCode.PresetMultipleRegisters, CreateFrameData(startAddress, registerValues))
        {
            this.startAddress = startAddress;
            this.registerValues = registerValues;
        }

        public ushort StartAddress
        {
            get { return startAddress; }
        }

        public ushort[] RegisterValues
        {
            get { return registerValues; }
        }

        private static byte[] CreateFrameData(ushort startAddress, ushort[] registerValues)
        {
            var registerCount = registerValues.Length;
            // The limit is 1..123 registers, checked before any identifier is taken.
            if (registerCount < 1 || registerCount > 123)
            {
                throw new ArgumentOutOfRangeException(StringResources.Get(38820));
            }

            var byteCount = 2 * registerCount;
            var frame = new byte[5 + byteCount];
            frame[0] = (byte) ((startAddress >> 8) & 255);
            frame[1] = (byte) (startAddress & 255);
            // The high byte of the count is always 0, because the limit of 123 fits in one byte.
            frame[2] = 0;
            frame[3] = (byte) registerCount;
            // There are two bytes per register, so 123 registers give 246 bytes, which still fits
            // in the byte count field.
            frame[4] = (byte) byteCount;
            for (var i = 0; i < registerCount; i++)
            {
                var registerValue = registerValues[i];
                // Each value is written high byte first. Register i occupies frame[5+2i] and
                // frame[6+2i].
                var highIndex = 5 + 2 * i;
                var lowIndex = 6 + 2 * i;
                frame[highIndex] = (byte) ((registerValue >> 8) & 255);
                frame[lowIndex] = (byte) (registerValue & 255);
            }

            return frame;
        }
    }
}
