// ReSharper disable once CheckNamespace

using System;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    internal class ModbusManager : IModbusManager
    {
        private readonly ModbusFactory _modbusFactory;

        /// <summary>
        /// The factory gets this instance so its CreateSerialModbusDevice can call back here and
        /// reach DeviceConfigs.
        /// </summary>
        public ModbusManager()
        {
            _modbusFactory = new ModbusFactory(this);
            DeviceConfigs = new DeviceConfigs();
            ModbusDevices = new ModbusDevices();
        }

        #region IDisposable Members

        /// <summary>
        /// Only the device collection is disposed; DeviceConfigs and the factory are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            ModbusDevices?.Dispose();
        }

        #endregion

        public IDeviceConfigs DeviceConfigs { get; }

        public IModbusDevices ModbusDevices { get; }

        public IModbusFactory Factory => _modbusFactory;

        public void SetAllDevicesIsActive(bool isActive)
        {
            (ModbusDevices as ModbusDevices)?.SetAllDevicesIsActive(isActive);
        }

        internal ISerialModbusDevice CreateSerialModbusDevice(Guid id, Guid deviceConfigId, string name, byte busId, Guid serialBusId)
        {
            // The cast holds because the ModbusRtu case builds a SerialModbusDevice. A null result
            // for an unknown config passes through the cast unchanged.
            var device = (ISerialModbusDevice)CreateModbusDevice(id, deviceConfigId, ModbusProtocolType.ModbusRtu, name);

            if (device != null)
            {
                // The bus id and serial bus id are set after construction. This method does not
                // itself add the device to ModbusDevices.
                device.BusId = busId;
                device.SerialBusId = serialBusId;
            }

            return device;
        }

        internal IModbusDevice CreateModbusDevice(Guid id, Guid deviceConfigId, ModbusProtocolType protocolType, string name)
        {
            // An unknown config id returns null before any device is built.
            var deviceConfig = DeviceConfigs.GetDeviceConfigById(deviceConfigId);
            if (deviceConfig == null)
            {
                return null;
            }

            ModbusDevice device = null;

            // An RTU device starts with bus id 0, and a TCP device starts with IPAddress.None and
            // 0. Any other protocol throws ArgumentOutOfRangeException.
            switch (protocolType)
            {
                case ModbusProtocolType.ModbusRtu:
                    device = new SerialModbusDevice(id, deviceConfig, 0, name);
                    break;
                case ModbusProtocolType.ModbusTcp:
                    device = new TcpModbusDevice(id, deviceConfig, System.Net.IPAddress.None, 0);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(protocolType), protocolType, null);
            }

            return device;
        }
    }
}
