using System;
using Torverex.Base.Utils;

namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Force multiple coils response for Modbus.
    /// </summary>
    internal sealed class ForceMultipleCoilsResponse : ModbusResponse
    {
        private readonly ushort startAddress;
        private readonly ushort outputCount;

        internal ForceMultipleCoilsResponse(ushort transactionIdentifier, byte unitIdentifier, byte[] frameData) :
            base(ModbusFunctionCode.ForceMultipleCoils, transactionIdentifier, unitIdentifier, frameData)
        {
            // The frame must hold at least 4 bytes, or BitConverter throws. Address and count
            // arrive high byte first.
            startAddress = BitConverter.ToUInt16(frameData, 0).ReverseBytes();
            outputCount = BitConverter.ToUInt16(frameData, 2).ReverseBytes();
            // The echoed count is clamped to 1..1968, the same range the request enforces, so 0
            // reads as 1 and 3000 as 1968.
            outputCount = (ushort) Math.Min(Math.Max((int) OutputCount, 1), 1968);
        }

        public ushort StartAddress
        {
            get { return startAddress; }
        }

        public ushort OutputCount
        {
            get { return outputCount; }
        }
    }
}
