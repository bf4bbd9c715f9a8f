using System.Diagnostics;
using Torverex.Modbus.Devices.Values;

namespace Torverex.Modbus
{
    /// <summary>
    /// Event arguments naming the value whose content changed.
    /// </summary>
    internal sealed class ModbusValueChangedEventArgs : IModbusValueChangedEventArgs
    {
        public ModbusValueChangedEventArgs(IModbusValue modbusValue)
        {
            this.modbusValue = modbusValue;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IModbusValue modbusValue;

        public IModbusValue ModbusValueObject
        {
            get => modbusValue;
        }
    }
}
