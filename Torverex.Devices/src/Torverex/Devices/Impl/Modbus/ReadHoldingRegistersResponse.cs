using System;
using System.Collections.Generic;
using Torverex.Base.Utils;

namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Read holding registers response for Modbus.
    /// </summary>
    internal sealed class ReadHoldingRegistersResponse : ModbusResponse
    {
        private readonly ushort[] registerValues;

        internal ReadHoldingRegistersResponse(ushort transactionIdentifier, byte unitIdentifier, byte[] frameData) :
            base(ModbusFunctionCode.ReadHoldingRegisters, transactionIdentifier, unitIdentifier, frameData)
        {
            // The count byte is capped at the bytes actually received, so a short frame cannot
            // push reads past the array. An empty frame yields no registers.
            var byteCount = frameData.Length != 0 ? Math.Min((int) frameData[0], frameData.Length - 1) : 0;
            var frameRegisterValues = new List<ushort>(byteCount);
            // Register data starts after the count byte. With a count of 4, the loop reads at
            // offsets 1 and 3, which gives two registers.
            for (var i = 1; i < byteCount; i += 2)
            {
                // Modbus sends 16-bit values high byte first, so the bytes read by BitConverter
                // are reversed into host order.
                var registerValue = BitConverter.ToUInt16(frameData, i).ReverseBytes();
                frameRegisterValues.Add(registerValue);
            }

            registerValues = frameRegisterValues.ToArray();
        }

        public ushort[] RegisterValues
        {
            get { return registerValues; }
        }
    }
}
