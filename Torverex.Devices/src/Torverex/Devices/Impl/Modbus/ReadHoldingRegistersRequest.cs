using System;
using System.Collections.Generic;
using Torverex.Base.Utils;

namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Read holding registers request for Modbus.
    /// </summary>
    internal sealed class ReadHoldingRegistersRequest : ModbusRequest
    {
        private readonly ushort startAddress;

        internal ReadHoldingRegistersRequest(ushort startAddress, ushort registerCount) : base(
            ModbusFunctionCode.ReadHoldingRegisters, CreateFrameData(startAddress,
                registerCount))
        {
            // Register reads are limited to 1..125 per request. This runs only after the base
            // constructor has consumed a transaction identifier.
            if (registerCount < 1 || registerCount > 125)
            {
                throw new ArgumentOutOfRangeException(StringResources.Get(38770));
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
