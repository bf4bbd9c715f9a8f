/*
 * Builds the read-discrete-inputs request PDU: the function code, the start address in two bytes
 * with the high byte first, and the input count in two bytes with the high byte first. Only the
 * number of values is sent, not the values themselves.
 */
using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus.Commands
{
    class ReadDiscreteInputsRequest : ModbusRequest
    {
        public ReadDiscreteInputsRequest(ModbusRequestCommandSequence commandSequence, ushort modbusStartAddress, List<ushort> modbusValues, int deviceResponseTimeoutInMilliseconds) : 
            base(commandSequence, ModbusFunctionCode.ReadDiscreteInputs, modbusStartAddress, modbusValues, deviceResponseTimeoutInMilliseconds)
        {
        }

        /// <summary>
        /// Same layout as the coil read; quantity is capped at 2000 here.
        /// </summary>
        public override byte[] CreateModbusCommandFrame()
        {
            List<byte> frameBytes = new List<byte>();
            AddFunctionCodeToFrame(FunctionCode, ref frameBytes);
            frameBytes.Add((byte)((ModbusStartAddress >> 8) & 0xff));
            frameBytes.Add((byte)(ModbusStartAddress & 0xff));
            // For example, 2500 values are sent as 2000, giving count bytes 07 D0.
            int count = ModbusValues.Count > 0x7d0 ? 0x7d0 : ModbusValues.Count;  // max 2000
            frameBytes.Add((byte)((count >> 8) & 0xff));
            frameBytes.Add((byte)(count & 0xff));
            return frameBytes.ToArray();
        }
    }
}
