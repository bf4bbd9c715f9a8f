/*
 * Builds the read-holding-registers request PDU: the function code, the start address as high then
 * low byte, and the register count as high then low byte. The count is the number of values,
 * limited to 125; with 200 values the count bytes are 00 7D.
 */
using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus.Commands
{
    class ReadHoldingRegistersRequest : ModbusRequest
    {
        public ReadHoldingRegistersRequest(ModbusRequestCommandSequence commandSequence, ushort modbusStartAddress, List<ushort> modbusValues, int deviceResponseTimeoutInMilliseconds) : 
            base(commandSequence, ModbusFunctionCode.ReadHoldingRegisters, modbusStartAddress, modbusValues, deviceResponseTimeoutInMilliseconds)
        {
        }

        public override byte[] CreateModbusCommandFrame()
        {
            List<byte> frameBytes = new List<byte>();
            AddFunctionCodeToFrame(FunctionCode, ref frameBytes);
            frameBytes.Add((byte)((ModbusStartAddress >> 8) & 0xff));
            frameBytes.Add((byte)(ModbusStartAddress & 0xff));
            int count = ModbusValues.Count > 0x7d ? 0x7d : ModbusValues.Count;  // max 125 words
            frameBytes.Add((byte)((count >> 8) & 0xff));
            frameBytes.Add((byte)(count & 0xff));
            return frameBytes.ToArray();
        }
    }
}
