using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Read/write multiple registers (0x17) request: writes the register contents and reads the
    /// same registers back in one transaction.
    /// </summary>
    internal sealed class WriteReadMultipleRegistersRequest : ModbusCommand
    {
        public WriteReadMultipleRegistersRequest(ModbusValueCommands modbusCommands, ushort startAddress, List<ushort> addressValues, int responseTimeout)
            : base(modbusCommands, ModbusFunctionCode.WriteReadMultipleRegisters, startAddress, addressValues, responseTimeout)
        {
        }

        public override byte[] BuildRequest()
        {
            int count = addressValues.Count > 121 ? 121 : addressValues.Count;
            List<byte> request = new List<byte>(ModbusPduHelper.BuildAddressAndQuantity(FunctionCode, startAddress, count));
            request.Add((byte)((startAddress >> 8) & 0xFF));
            request.Add((byte)(startAddress & 0xFF));
            request.Add((byte)((count >> 8) & 0xFF));
            request.Add((byte)(count & 0xFF));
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
