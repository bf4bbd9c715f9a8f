using System;
using System.Collections.Generic;

namespace Torverex.Modbus.Devices
{
    /// <summary>
    /// The devices of a manager, by id.
    /// </summary>
    public interface IModbusDevices : IDisposable
    {
        IReadOnlyList<IModbusDevice> Devices { get; }

        event EventHandler<ModbusDeviceEventArgs> ModbusDeviceAdded;

        event EventHandler<ModbusDeviceEventArgs> ModbusDeviceRemoved;

        IModbusDevice GetDeviceById(Guid id);

        bool AddModbusDevice(IModbusDevice device);

        bool DeleteModbusDevice(Guid id);

        void SetDevicesActive(bool isActive);
    }
}
