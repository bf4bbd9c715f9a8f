using System;
using Torverex.Base.Utils;

namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Preset single register response for Modbus.
    /// </summary>
    internal sealed class PresetSingleRegisterResponse : ModbusResponse
    {
        private readonly ushort registerAddress;
        private readonly ushort registerValue;

        internal PresetSingleRegisterResponse(ushort transactionIdentifier, byte unitIdentifier, byte[] frameData) :
            base(ModbusFunctionCode.PresetSingleRegister, transactionIdentifier, unitIdentifier, frameData)
        {
            // Needs at least 4 bytes: the echoed address, then the written value, each high byte
            // first.
            registerAddress = BitConverter.ToUInt16(frameData, 0).ReverseBytes();
            registerValue = BitConverter.ToUInt16(frameData, 2).ReverseBytes();
        }

        public ushort RegisterAddress
        {
            get { return registerAddress; }
        }

        public ushort RegisterValue
        {
            get { return registerValue; }
        }
    }
}
