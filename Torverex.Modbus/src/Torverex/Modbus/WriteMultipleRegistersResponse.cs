using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Write multiple registers (0x10) response: echoes the request's address and quantity.
    /// </summary>
    internal sealed class WriteMultipleRegistersResponse : ModbusResponse
    {
        public WriteMultipleRegistersResponse(byte[] responseData) : base(responseData)
        {
        }

        protected override bool TryReadData(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.IsEcho(responseData, ModbusFunctionCode.WriteMultipleRegisters, command.startAddress, (ushort)(command.addressValues.Count > 123 ? 123 : command.addressValues.Count));
        }

        protected override bool TryReadErrorCode(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.IsExceptionResponse(responseData, ModbusFunctionCode.WriteMultipleRegisters);
        }
    }
}
