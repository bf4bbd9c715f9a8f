using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Write multiple registers (0x10) request: start address, quantity, byte count and the
    /// register contents, high byte first.
    /// </summary>
    internal sealed class WriteMultipleRegistersRequest : ModbusCommand
    {
        public WriteMultipleRegistersRequest(ModbusValueCommands modbusCommands, ushort startAddress, List<ushort> addressValues, int responseTimeout)
            : base(modbusCommands, ModbusFunctionCode.WriteMultipleRegisters, startAddress, addressValues, responseTimeout)
        {
        }

        public override byte[] BuildRequest()
        {
            int count = addressValues.Count > 123 ? 123 : addressValues.Count;
            List<byte> request = new List<byte>(ModbusPduHelper.BuildAddressAndQuantity(FunctionCode, startAddress, count));
            request.Add((byte)(count * 2));
            for (int i = 0; i < count; i++)
            {
                request.Add((byte)((addressValues[i] >> 8) & 0xFF));
                request.Add((byte)(addressValues[i] & 0xFF));
            }
            return request.ToArray();
        }
    }
}
