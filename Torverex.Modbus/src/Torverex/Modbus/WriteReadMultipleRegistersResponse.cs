using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Read/write multiple registers (0x17) response: byte count and data; each requested address gets its register value (the registers read back).
    /// </summary>
    internal sealed class WriteReadMultipleRegistersResponse : ModbusResponse
    {
        public WriteReadMultipleRegistersResponse(byte[] responseData) : base(responseData)
        {
        }

        protected override bool TryReadData(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.TryReadRegisters(responseData, ModbusFunctionCode.WriteReadMultipleRegisters, command.startAddress, command.addressValues.Count, addressValueDictionary);
        }

        protected override bool TryReadErrorCode(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.IsExceptionResponse(responseData, ModbusFunctionCode.WriteReadMultipleRegisters);
        }
    }
}
