using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Read input registers (0x04) request: start address and quantity (at most 125).
    /// </summary>
    internal sealed class ReadInputRegisterRequest : ModbusCommand
    {
        public ReadInputRegisterRequest(ModbusValueCommands modbusCommands, ushort startAddress, List<ushort> addressValues, int responseTimeout)
            : base(modbusCommands, ModbusFunctionCode.ReadInputRegister, startAddress, addressValues, responseTimeout)
        {
        }

        public override byte[] BuildRequest()
        {
            return ModbusPduHelper.BuildAddressAndQuantity(FunctionCode, startAddress, addressValues.Count > 125 ? 125 : addressValues.Count);
        }
    }
}
