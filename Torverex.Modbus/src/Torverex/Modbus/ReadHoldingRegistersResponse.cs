using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Read holding registers (0x03) response: byte count and data; each requested address gets its register value.
    /// </summary>
    internal sealed class ReadHoldingRegistersResponse : ModbusResponse
    {
        public ReadHoldingRegistersResponse(byte[] responseData) : base(responseData)
        {
        }

        protected override bool TryReadData(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.TryReadRegisters(responseData, ModbusFunctionCode.ReadHoldingRegisters, command.startAddress, command.addressValues.Count, addressValueDictionary);
        }

        protected override bool TryReadErrorCode(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.IsExceptionResponse(responseData, ModbusFunctionCode.ReadHoldingRegisters);
        }
    }
}
