using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Read coils (0x01) request: start address and quantity (at most 2000).
    /// </summary>
    internal sealed class ReadCoilsRequest : ModbusCommand
    {
        public ReadCoilsRequest(ModbusValueCommands modbusCommands, ushort startAddress, List<ushort> addressValues, int responseTimeout)
            : base(modbusCommands, ModbusFunctionCode.ReadCoils, startAddress, addressValues, responseTimeout)
        {
        }

        public override byte[] BuildRequest()
        {
            return ModbusPduHelper.BuildAddressAndQuantity(FunctionCode, startAddress, addressValues.Count > 2000 ? 2000 : addressValues.Count);
        }
    }
}
