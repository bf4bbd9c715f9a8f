using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Write multiple coils (0x0F) response: echoes the request's address and quantity.
    /// </summary>
    internal sealed class WriteMultipleCoilsResponse : ModbusResponse
    {
        public WriteMultipleCoilsResponse(byte[] responseData) : base(responseData)
        {
        }

        protected override bool TryReadData(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.IsEcho(responseData, ModbusFunctionCode.WriteMultipleCoils, command.startAddress, (ushort)(command.addressValues.Count > 1968 ? 1968 : command.addressValues.Count));
        }

        protected override bool TryReadErrorCode(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.IsExceptionResponse(responseData, ModbusFunctionCode.WriteMultipleCoils);
        }
    }
}
