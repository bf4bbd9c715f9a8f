using System;
using Torverex.Base.Utils;

namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Write multiple registers response for Modbus.
    /// </summary>
    internal sealed class WriteMultipleRegistersResponse : ModbusResponse
    {
        private readonly ushort startAddress;
        private readonly ushort registerCount;

        internal WriteMultipleRegistersResponse(ushort transactionIdentifier, byte unitIdentifier, byte[] frameData) :
            base(ModbusFunctionCode.PresetMultipleRegisters, transactionIdentifier, unitIdentifier, frameData)
        {
            // The frame must hold at least 4 bytes: the start address, then the register count,
            // each high byte first.
            startAddress = BitConverter.ToUInt16(frameData, 0).ReverseBytes();
            registerCount = BitConverter.ToUInt16(frameData, 2).ReverseBytes();
        }

        public ushort StartAddress
        {
            get { return startAddress; }
        }

        public ushort RegisterCount
        {
            get { return registerCount; }
        }
    }
}
