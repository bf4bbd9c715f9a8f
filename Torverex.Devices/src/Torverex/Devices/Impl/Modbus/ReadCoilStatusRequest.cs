using System;
using System.Collections.Generic;
using Torverex.Base.Utils;

namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Read coil status request for Modbus.
    /// </summary>
    internal sealed class ReadCoilStatusRequest : ModbusRequest
    {
        private readonly ushort startAddress;

        /// <summary>
        /// The frame data is built before the range check runs, so an out-of-range count still
        /// consumes a transaction identifier before it throws.
        /// </summary>
        public ReadCoilStatusRequest(ushort startAddress, ushort coilCount) : base(ModbusFunctionCode.ReadCoilStatus,
            CreateFrameData(startAddress,
                coilCount))
        {
            // Coil reads are limited to 1..2000 per request.
            if (coilCount < 1 || coilCount > 2000)
            {
                throw new ArgumentOutOfRangeException(StringResources.Get(38687));
            }

            this.startAddress = startAddress;
        }

        public ushort StartAddress
        {
            get { return startAddress; }
        }

        private static byte[] CreateFrameData(ushort startAddress, ushort coilCount)
        {
            var list = new List<byte>();
            // Address, then count, each converted to high-byte-first order, for 4 bytes in total.
            var bytes = BitConverter.GetBytes(startAddress.ReverseBytes());
            list.AddRange(bytes);
            var bytes2 = BitConverter.GetBytes(coilCount.ReverseBytes());
            list.AddRange(bytes2);
            return list.ToArray();
        }
    }
}
