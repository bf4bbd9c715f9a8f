using System;
using System.Collections.Generic;
using Torverex.Base.Utils;

namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Read input status request for Modbus.
    /// </summary>
    internal sealed class ReadInputStatusRequest : ModbusRequest
    {
        private readonly ushort startAddress;

        public ReadInputStatusRequest(ushort startAddress, ushort inputCount) : base(
            ModbusFunctionCode.ReadInputStatus, CreateFrameData(startAddress,
                inputCount))
        {
            // Input status reads are limited to 1..2000 per request. The base constructor has
            // already run when this check throws.
            if (inputCount < 1 || inputCount > 2000)
            {
                throw new ArgumentOutOfRangeException(StringResources.Get(38706));
            }

            this.startAddress = startAddress;
        }

        public ushort StartAddress
        {
            get { return startAddress; }
        }

        private static byte[] CreateFrameData(ushort startAddress, ushort inputCount)
        {
            var list = new List<byte>();
            // Address, then count, each converted to high-byte-first order, for 4 bytes in total.
            var bytes = BitConverter.GetBytes(startAddress.ReverseBytes());
            list.AddRange(bytes);
            var bytes2 = BitConverter.GetBytes(inputCount.ReverseBytes());
            list.AddRange(bytes2);
            return list.ToArray();
        }
    }
}
