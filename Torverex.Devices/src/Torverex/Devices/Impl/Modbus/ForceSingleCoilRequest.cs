using System;
using System.Collections.Generic;
using Torverex.Base.Utils;

namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Force single coil request for Modbus.
    /// </summary>
    internal sealed class ForceSingleCoilRequest : ModbusRequest
    {
        private readonly ushort startAddress;
        private readonly ushort index;
        private readonly CoilState coilState;

        /// <summary>
        /// The coil address is the register address plus the offset, and it is checked for overflow
        /// before the frame is built.
        /// </summary>
        public ForceSingleCoilRequest(ushort registerAddress, ushort coilOffset,
            CoilState coilState) : base(ModbusFunctionCode.ForceSingleCoil,
            CreateFrameData(
                GetCoilAddress
                    (registerAddress,
                        coilOffset),
                coilState))
        {
            this.index = coilOffset;
            this.startAddress = registerAddress;
            this.coilState = coilState;
        }

        public ushort CoilAddress
        {
            // This sum is cast without a check, but the constructor has already rejected sums
            // above 65535.
            get { return (ushort) (StartAddress + Index); }
        }

        public ushort StartAddress
        {
            get { return startAddress; }
        }

        public ushort Index
        {
            get { return index; }
        }

        public CoilState CoilState
        {
            get { return coilState; }
        }

        private static ushort GetCoilAddress(ushort registerAddress, ushort coilOffset)
        {
            // The sum is computed as int, so 65535 + 1 shows up as 65536 and throws instead of
            // wrapping.
            var address = registerAddress + coilOffset;
            if (address > 65535)
            {
                throw new ArgumentOutOfRangeException(StringResources.Get(38849));
            }

            return (ushort) address;
        }

        private static byte[] CreateFrameData(ushort coilAddress, CoilState coilState)
        {
            var list = new List<byte>();
            var bytes = BitConverter.GetBytes(coilAddress.ReverseBytes());
            list.AddRange(bytes);
            // The CoilState value is sent as the 16-bit data field, high byte first.
            var bytes2 = BitConverter.GetBytes(((ushort) coilState).ReverseBytes());
            list.AddRange(bytes2);
            return list.ToArray();
        }
    }
}
