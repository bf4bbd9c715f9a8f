using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Read input registers (0x04) response: byte count and data; each requested address gets its register value.
    /// </summary>
    internal sealed class ReadInputRegisterResponse : ModbusResponse
    {
        public ReadInputRegisterResponse(byte[] responseData) : base(responseData)
        {
        }

        protected override bool TryReadData(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.TryReadRegisters(responseData, ModbusFunctionCode.ReadInputRegister, command.startAddress, command.addressValues.Count, addressValueDictionary);
        }

        protected override bool TryReadErrorCode(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.IsExceptionResponse(responseData, ModbusFunctionCode.ReadInputRegister);
        }
    }
}
