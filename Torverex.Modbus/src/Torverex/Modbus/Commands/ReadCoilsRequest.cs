/*
 * Builds the five-byte read-coils request PDU: the function code, the start address as high then
 * low byte, and the coil count as high then low byte. Only the number of values goes into the
 * frame, capped at 2000. For start 0x0013 and 37 values, the bytes after the code are 00 13 00 25.
 */
using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus.Commands
{
    class ReadCoilsRequest : ModbusRequest
    {
        public ReadCoilsRequest(ModbusRequestCommandSequence commandSequence, ushort modbusStartAddress, List<ushort> modbusValues, int deviceResponseTimeoutInMilliseconds) : 
            base(commandSequence, ModbusFunctionCode.ReadCoils, modbusStartAddress, modbusValues, deviceResponseTimeoutInMilliseconds)
        {
        }

        public override byte[] CreateModbusCommandFrame()
        {
            List<byte> frameBytes = new List<byte>();
            AddFunctionCodeToFrame(FunctionCode, ref frameBytes);
            frameBytes.Add((byte)((ModbusStartAddress >> 8) & 0xff));
            frameBytes.Add((byte)(ModbusStartAddress & 0xff));
            int count = ModbusValues.Count > 2000 ? 2000 : ModbusValues.Count;
            frameBytes.Add((byte)((count >> 8) & 0xff));
            frameBytes.Add((byte)(count & 0xff));
            return frameBytes.ToArray();
        }
    }
}
