using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Write single coil (0x05) response: echoes the request's address and coil state.
    /// </summary>
    internal sealed class WriteSingleCoilResponse : ModbusResponse
    {
        public WriteSingleCoilResponse(byte[] responseData) : base(responseData)
        {
        }

        protected override bool TryReadData(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.IsEcho(responseData, ModbusFunctionCode.WriteSingleCoil, command.startAddress, (ushort)(command.addressValues[0] != 0 ? 0xFF00 : 0x0000));
        }

        protected override bool TryReadErrorCode(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.IsExceptionResponse(responseData, ModbusFunctionCode.WriteSingleCoil);
        }
    }
}
