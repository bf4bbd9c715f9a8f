using System;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Entry point of the Modbus library: holds the device configurations, the devices and the
    /// factory that creates both. Obtained through <see cref="ModbusManagerFactory"/>.
    /// </summary>
    public interface IModbusManager : IDisposable
    {
        IDeviceConfigs DeviceConfigs { get; }

        IModbusDevices ModbusDevices { get; }

        IModbusFactory Factory { get; }

        /// <summary>
        /// Switches every device on or off.
        /// </summary>
        void SetAllDevicesIsActive(bool isActive);
    }
}
