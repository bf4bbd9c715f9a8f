using System;
using Torverex.Base.Utils;

namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Force single coil response for Modbus.
    /// </summary>
    internal sealed class ForceSingleCoilResponse : ModbusResponse
    {
        private readonly ushort startAddress;
        private readonly CoilState status;

        internal ForceSingleCoilResponse(ushort transactionIdentifier, byte unitIdentifier, byte[] frameData) : base(
            ModbusFunctionCode.ForceSingleCoil, transactionIdentifier, unitIdentifier, frameData)
        {
            // Needs at least 4 bytes. The echoed value is cast straight to CoilState with no check
            // that it is a defined member.
            this.startAddress = BitConverter.ToUInt16(frameData, 0).ReverseBytes();
            this.status = (CoilState) BitConverter.ToUInt16(frameData, 2).ReverseBytes();
        }

        public ushort StartAddress
        {
            get { return startAddress; }
        }

        public CoilState CoilState
        {
            get { return status; }
        }
    }
}
