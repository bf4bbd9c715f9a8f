using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Read holding registers (0x03) request: start address and quantity (at most 125).
    /// </summary>
    internal sealed class ReadHoldingRegistersRequest : ModbusCommand
    {
        public ReadHoldingRegistersRequest(ModbusValueCommands modbusCommands, ushort startAddress, List<ushort> addressValues, int responseTimeout)
            : base(modbusCommands, ModbusFunctionCode.ReadHoldingRegisters, startAddress, addressValues, responseTimeout)
        {
        }

        public override byte[] BuildRequest()
        {
            return ModbusPduHelper.BuildAddressAndQuantity(FunctionCode, startAddress, addressValues.Count > 125 ? 125 : addressValues.Count);
        }
    }
}
