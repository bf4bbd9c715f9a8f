using System;
using System.Collections.Generic;
using Torverex.Base.Utils;

namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Write Register request for Modbus.
    /// </summary>
    internal sealed class WriteRegisterRequest : ModbusRequest
    {
        private readonly ushort startAddress;

        private readonly ushort index;

        private readonly ushort registerValue;

        public WriteRegisterRequest(ushort startAddress, ushort index, ushort registerValue) : base(
            ModbusFunctionCode.PresetSingleRegister, CreateFrameData(startAddress, index, registerValue))
        {
            this.startAddress = startAddress;
            this.index = index;
            this.registerValue = registerValue;
        }

        public ushort RegisterAddress
        {
            // The constructor already rejected sums above 65535 through GetRegisterAddress, so
            // this cast cannot wrap.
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

        public ushort RegisterValue
        {
            get { return registerValue; }
        }

        private static ushort GetRegisterAddress(ushort startAddress, ushort index)
        {
            // The sum is computed as int so that an overflow past 65535 is detected instead of
            // wrapping to a low address.
            var address = startAddress + index;
            if (address > 65535)
            {
                throw new ArgumentOutOfRangeException(StringResources.Get(38849));
            }

            return (ushort) address;
        }

        private static byte[] CreateFrameData(ushort startAddress, ushort index, ushort registerValue)
        {
            var list = new List<byte>();
            // The target address is start plus index, checked for range before the frame is built.
            var bytes = BitConverter.GetBytes(GetRegisterAddress(startAddress, index).ReverseBytes());
            list.AddRange(bytes);
            var bytes2 = BitConverter.GetBytes(registerValue.ReverseBytes());
            list.AddRange(bytes2);
            return list.ToArray();
        }
    }
}
