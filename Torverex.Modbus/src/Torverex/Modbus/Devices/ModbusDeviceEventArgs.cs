using System;

namespace Torverex.Modbus.Devices
{
    /// <summary>
    /// Carries the device an event refers to.
    /// </summary>
    public class ModbusDeviceEventArgs : EventArgs
    {
        public readonly IModbusDevice ModbusDevice;
		public ModbusDeviceEventArgs(IModbusDevice modbusDevice) 
        { 
            ModbusDevice = modbusDevice; 
        }
    }
}
