using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Write single coil (0x05) request: the coil address, then 0xFF00 for on or 0x0000 for off.
    /// Any nonzero register value switches the coil on.
    /// </summary>
    internal sealed class WriteSingleCoilRequest : ModbusCommand
    {
        public WriteSingleCoilRequest(ModbusValueCommands modbusCommands, ushort startAddress, List<ushort> addressValues, int responseTimeout)
            : base(modbusCommands, ModbusFunctionCode.WriteSingleCoil, startAddress, addressValues, responseTimeout)
        {
        }

        public override byte[] BuildRequest()
        {
            return ModbusPduHelper.BuildAddressAndQuantity(FunctionCode, startAddress, addressValues[0] != 0 ? 0xFF00 : 0x0000);
        }
    }
}
