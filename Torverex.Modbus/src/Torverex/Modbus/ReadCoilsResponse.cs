using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Read coils (0x01) response: byte count and data; each requested address gets its register value.
    /// </summary>
    internal sealed class ReadCoilsResponse : ModbusResponse
    {
        public ReadCoilsResponse(byte[] responseData) : base(responseData)
        {
        }

        protected override bool TryReadData(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.TryReadBits(responseData, ModbusFunctionCode.ReadCoils, command.startAddress, command.addressValues.Count, addressValueDictionary);
        }

        protected override bool TryReadErrorCode(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
        {
            return ModbusPduHelper.IsExceptionResponse(responseData, ModbusFunctionCode.ReadCoils);
        }
    }
}
