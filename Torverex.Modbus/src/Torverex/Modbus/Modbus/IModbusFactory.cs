using System;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;

namespace Torverex.Modbus.Modbus
{
    /// <summary>
    /// Creates configuration objects and devices of one <see cref="IModbusManager"/>.
    /// </summary>
    public interface IModbusFactory
    {
        /// <summary>
        /// Returns null when the byte mappings do not fit the value type or were not created by
        /// <see cref="CreateByteAddressMapping"/>.
        /// </summary>
        IValueConfig CreateValueConfig(string identifier, string unit, string description,
            ModbusValueType valueType, ModbusReadFunction readFunction,
            ModbusWriteFunction writeFunction, int refreshTimeInSeconds,
            IByteAddressMapping[] addressMappings,
            IValueRefreshTime[] refreshReadValuesOnValueChanged, int responseTimeoutInMilliseconds,
            double scaleFactor, string scaledUnit);

        IValueRefreshTime CreateValueRefreshTime(string identifier, long timeInMilliseconds);

        IValueConfigGroup CreateValueConfigGroup(string identifier, string[] valueIdentifiers);

        /// <summary>
        /// address is a 16-bit register address (callers compute it as int).
        /// </summary>
        IByteAddressMapping CreateByteAddressMapping(int address, HighLow mapToValueByte);

        /// <summary>
        /// Returns null for an empty id.
        /// </summary>
        IDeviceConfig CreateDeviceConfig(Guid id, string name, int responseTimeoutInMilliseconds);

        /// <summary>
        /// Returns null when no device configuration has the id deviceConfigId.
        /// </summary>
        ISerialModbusDevice CreateSerialModbusDevice(Guid id, Guid deviceConfigId, string name, byte busId, Guid serialBusId);

        /// <summary>
        /// Returns null when no device configuration has the id deviceConfigId. Once added to
        /// <see cref="IModbusManager.ModbusDevices"/>, the device is polled over Modbus TCP at
        /// ipAddress and portNo.
        /// </summary>
        ITcpModbusDevice CreateTcpModbusDevice(Guid id, Guid deviceConfigId, string name, System.Net.IPAddress ipAddress, uint portNo);
    }
}
