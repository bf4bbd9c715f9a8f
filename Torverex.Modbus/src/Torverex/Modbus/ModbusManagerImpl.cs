using System;
using System.Diagnostics;

namespace Torverex.Modbus
{
    /// <summary>
    /// Owns the configurations, the devices and the factory. Disposing it disposes only the device
    /// collection.
    /// </summary>
    internal sealed class ModbusManagerImpl : Torverex.Modbus.IModbusManager, IDisposable
    {
        #region Private Fields
        
        private readonly ModbusFactoryImpl fac;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Torverex.Modbus.Configs.IDeviceConfigs configs;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Torverex.Modbus.Devices.IModbusDevices devices;

        #endregion Private Fields



        #region Public Properties

        public ModbusManagerImpl()
        {
            // The factory receives this manager so that device creation can look up configurations
            // through DeviceConfigs.
            this.fac = new ModbusFactoryImpl(this);
            this.configs = new DeviceConfigs();
            this.devices = new ModbusDevices();
        }

        public void Dispose()
        {
            this.ModbusDevices?.Dispose();
        }


        public Torverex.Modbus.Configs.IDeviceConfigs DeviceConfigs => this.configs;

        public Torverex.Modbus.Devices.IModbusDevices ModbusDevices => this.devices;

        public Torverex.Modbus.Modbus.IModbusFactory Factory => this.fac;

        public void SetAllDevicesIsActive(bool isActive)
        {
            (this.ModbusDevices as ModbusDevices)?.SetDevicesActive(isActive);
        }

        #endregion Public Properties

        #region Internal Methods

        /// <summary>
        /// Returns null when no configuration exists for deviceConfigId. Bus settings are applied
        /// only to a device that was actually created.
        /// </summary>
        internal Torverex.Modbus.Devices.ISerialModbusDevice CreateSerialModbusDevice(Guid id, Guid deviceConfigId, string name, byte busId, Guid serialBusId)
        {
            // This is a hard cast, so an RTU device that did not implement ISerialModbusDevice
            // would throw InvalidCastException here.
            Torverex.Modbus.Devices.ISerialModbusDevice serialModbusDevice = (Torverex.Modbus.Devices.ISerialModbusDevice)
                this.CreateModbusDevice(id, deviceConfigId, Torverex.Modbus.ModbusProtocolType.ModbusRtu, name);
            if (serialModbusDevice != null)
            {
                serialModbusDevice.BusId = busId;
                serialModbusDevice.SerialBusId = serialBusId;
            }

            return serialModbusDevice;
        }

        /// <summary>
        /// Returns null when no configuration exists for deviceConfigId. The device is reached at
        /// ipAddress and portNo once it is added to ModbusDevices.
        /// </summary>
        internal Torverex.Modbus.Devices.ITcpModbusDevice CreateTcpModbusDevice(Guid id, Guid deviceConfigId, string name, System.Net.IPAddress ipAddress, uint portNo)
        {
            var deviceConfig = this.DeviceConfigs.GetDeviceConfigById(deviceConfigId);
            if (deviceConfig == null) return null;

            return new ModbusTcpDevice(id, deviceConfig, ipAddress, portNo) { Name = name };
        }

        internal Torverex.Modbus.Devices.IModbusDevice CreateModbusDevice(Guid id, Guid deviceConfigId, Torverex.Modbus.ModbusProtocolType protocolType, string name)
        {
            var deviceConfig = this.DeviceConfigs.GetDeviceConfigById(deviceConfigId);
            // An unknown configuration id yields null rather than an exception.
            if (deviceConfig == null) return null;

            ModbusDeviceBase modbusDevice = null;
            switch (protocolType)
            {
                case Torverex.Modbus.ModbusProtocolType.ModbusRtu:
                    modbusDevice = new SerialBusModbusDevice(id, deviceConfig, 0, name);
                    break;
                case Torverex.Modbus.ModbusProtocolType.ModbusTcp:
                    // TCP devices start with IPAddress.None and port 0, and the name argument is
                    // not passed to them.
                    modbusDevice = new ModbusTcpDevice(id, deviceConfig, System.Net.IPAddress.None, 0u);
                    break;
                default:
                    // Any other protocol value throws, even when the configuration exists.
                    throw new ArgumentOutOfRangeException("protocolType", protocolType, null);
            }
            return modbusDevice;
        }

        #endregion Internal Methods
    }
}
