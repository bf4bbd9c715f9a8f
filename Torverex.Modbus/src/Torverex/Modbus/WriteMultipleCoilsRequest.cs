using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Write multiple coils (0x0F) request: start address, quantity, byte count and one bit per
    /// coil (least significant bit of the first byte first); a nonzero register value is on.
    /// </summary>
    internal sealed class WriteMultipleCoilsRequest : ModbusCommand
    {
        public WriteMultipleCoilsRequest(ModbusValueCommands modbusCommands, ushort startAddress, List<ushort> addressValues, int responseTimeout)
            : base(modbusCommands, ModbusFunctionCode.WriteMultipleCoils, startAddress, addressValues, responseTimeout)
        {
        }

        public override byte[] BuildRequest()
        {
            int count = addressValues.Count > 1968 ? 1968 : addressValues.Count;
            List<byte> request = new List<byte>(ModbusPduHelper.BuildAddressAndQuantity(FunctionCode, startAddress, count));
            byte[] bits = new byte[(count + 7) / 8];
            for (int i = 0; i < count; i++)
            {
                if (addressValues[i] != 0) bits[i / 8] |= (byte)(1 << (i % 8));
            }
            request.Add((byte)bits.Length);
            request.AddRange(bits);
            return request.ToArray();
        }
    }
}
