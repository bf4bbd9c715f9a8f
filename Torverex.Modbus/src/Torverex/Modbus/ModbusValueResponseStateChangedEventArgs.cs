using System.Diagnostics;
using Torverex.Modbus.Devices.Values;
using Torverex.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Event arguments carrying a value, whether a read or a write changed state, and the new
    /// response state.
    /// </summary>
    internal sealed class ModbusValueResponseStateChangedEventArgs : IModbusValueResponseStateChangedEventArgs
    {
        public ModbusValueResponseStateChangedEventArgs(IModbusValue modbusValue, ReadWriteType readWriteType, ModbusValueResponseState responseState)
        {
            this.modbusValue = modbusValue;
            this.readWriteType = readWriteType;
            this.responseState = responseState;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IModbusValue modbusValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReadWriteType readWriteType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ModbusValueResponseState responseState;

        public IModbusValue ModbusValueObject
        {
            get => modbusValue;
        }

        public ReadWriteType ReadWriteType
        {
            get => readWriteType;
        }

        public ModbusValueResponseState ResponseState
        {
            get => responseState;
        }
    }
}
