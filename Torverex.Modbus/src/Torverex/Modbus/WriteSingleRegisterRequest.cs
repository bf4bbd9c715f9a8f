using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Write single register (0x06) request: the register address and its new content.
    /// </summary>
    internal sealed class WriteSingleRegisterRequest : ModbusCommand
    {
        public WriteSingleRegisterRequest(ModbusValueCommands modbusCommands, ushort startAddress, List<ushort> addressValues, int responseTimeout)
            : base(modbusCommands, ModbusFunctionCode.WriteSingleRegister, startAddress, addressValues, responseTimeout)
        {
        }

        public override byte[] BuildRequest()
        {
            return ModbusPduHelper.BuildAddressAndQuantity(FunctionCode, startAddress, addressValues[0]);
        }
    }
}
