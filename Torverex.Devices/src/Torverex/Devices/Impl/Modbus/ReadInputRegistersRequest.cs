using System;
using System.Collections.Generic;
using Torverex.Base.Utils;

namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Read input registers request for Modbus.
    /// </summary>
    internal sealed class ReadInputRegistersRequest : ModbusRequest
    {
        private readonly ushort startAddress;

        public ReadInputRegistersRequest(ushort startAddress, ushort registerCount) : base(
            ModbusFunctionCode.ReadInputRegisters, CreateFrameData(startAddress,
                registerCount))
        {
            // Register reads are limited to 1..125 per request. The base constructor has already
            // built the frame when this check throws.
            if (registerCount < 1 || registerCount > 125)
            {
                throw new ArgumentOutOfRangeException(StringResources.Get(38727));
            }

            this.startAddress = startAddress;
        }

        public ushort StartAddress
        {
            get { return startAddress; }
        }

        private static byte[] CreateFrameData(ushort startAddress, ushort registerCount)
        {
            var list = new List<byte>();
            // Address, then count, each converted to high-byte-first order, for 4 bytes in total.
            var bytes = BitConverter.GetBytes(startAddress.ReverseBytes());
            list.AddRange(bytes);
            var bytes2 = BitConverter.GetBytes(registerCount.ReverseBytes());
            list.AddRange(bytes2);
            return list.ToArray();
        }
    }
}
