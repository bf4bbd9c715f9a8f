using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Write single register (0x06) response: echoes the request's address and new content.
    /// </summary>
    internal sealed class WriteSingleRegisterResponse : ModbusResponse
    {
        public WriteSingleRegisterResponse(byte[] responseData) : base(responseData)
        {
        }

        protected override bool TryReadData(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.IsEcho(responseData, ModbusFunctionCode.WriteSingleRegister, command.startAddress, command.addressValues[0]);
        }

        protected override bool TryReadErrorCode(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.IsExceptionResponse(responseData, ModbusFunctionCode.WriteSingleRegister);
        }
    }
}
