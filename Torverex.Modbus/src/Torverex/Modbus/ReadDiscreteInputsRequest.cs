using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Read discrete inputs (0x02) request: start address and quantity (at most 2000).
    /// </summary>
    internal sealed class ReadDiscreteInputsRequest : ModbusCommand
    {
        public ReadDiscreteInputsRequest(ModbusValueCommands modbusCommands, ushort startAddress, List<ushort> addressValues, int responseTimeout)
            : base(modbusCommands, ModbusFunctionCode.ReadDiscreteInputs, startAddress, addressValues, responseTimeout)
        {
        }

        public override byte[] BuildRequest()
        {
            return ModbusPduHelper.BuildAddressAndQuantity(FunctionCode, startAddress, addressValues.Count > 2000 ? 2000 : addressValues.Count);
        }
    }
}
