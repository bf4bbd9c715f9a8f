using A;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;
using Torverex.Modbus.Modbus;
using System;
using System.Collections.Generic;

namespace Torverex.Modbus
{
    /// <summary>
    /// Creates configuration objects, and hands device creation to the owning manager.
    /// </summary>
    internal sealed class ModbusFactoryImpl : IModbusFactory
    {
        #region Private Fields

        private readonly ModbusManagerImpl mgr;

        #endregion Private Fields

        #region Internal Constructors

        internal ModbusFactoryImpl(ModbusManagerImpl manager)
        {
            this.mgr = manager;
        }

        #endregion Internal Constructors

        #region IModbusFactory Members

        public IValueConfig CreateValueConfig(string identifier, string unit, string description,
            ModbusValueType valueType, ModbusReadFunction readFunction,
            ModbusWriteFunction writeFunction, int refreshTimeInSeconds,
            IByteAddressMapping[] addressMappings,
            IValueRefreshTime[] refreshReadValuesOnValueChanged, int responseTimeoutInMilliseconds,
            double scaleFactor, string scaledUnit)
        {
            List<ByteAddressMapping> vals = new List<ByteAddressMapping>();
            // Every mapping must be a ByteAddressMapping from CreateByteAddressMapping, and a single other
            // implementation makes the whole call return null. A null array throws from foreach.
            // An empty array gives a value with no mappings.
            foreach (var item in addressMappings)
            {
                if (item is ByteAddressMapping m)
                {
                    vals.Add(m);
                }
                else
                {
                    return null;
                }
            }

            var v = ModbusValueConfig.DataTypeToValueConfig(identifier, valueType, readFunction,
                writeFunction, refreshTimeInSeconds, vals.ToArray(), refreshReadValuesOnValueChanged,
                responseTimeoutInMilliseconds, scaleFactor);
            // Unit, scaled unit and description are not passed to DataTypeToValueConfig, so they are set on the
            // result afterwards.
            v.Unit = unit;
            v.ScaledUnit = scaledUnit;
            v.Description = description;
            return v;
        }

        public IValueRefreshTime CreateValueRefreshTime(string identifier, long timeInSeconds)
        {
            return new ValueRefreshTime(identifier, timeInSeconds);
        }

        public IValueConfigGroup CreateValueConfigGroup(string identifier, string[] valueIdentifiers)
        {
            return new ModbusValueConfigGroup(identifier, valueIdentifiers);
        }

        public IByteAddressMapping CreateByteAddressMapping(int address, Torverex.Modbus.HighLow mapToValueByte)
        {
            return new ByteAddressMapping((ushort)address, mapToValueByte);
        }

        public IDeviceConfig CreateDeviceConfig(Guid id, string name, int responseTimeoutInMilliseconds)
        {
            // Guid.Empty is rejected because devices find their configuration by this id.
            if (id == Guid.Empty) return null;
            
            return new DeviceConfig(id, name, responseTimeoutInMilliseconds);
        }

        /// <summary>
        /// Returns null when deviceConfigId matches no configuration.
        /// </summary>
        public ISerialModbusDevice CreateSerialModbusDevice(Guid id, Guid deviceConfigId, string name, byte busId, Guid serialBusId)
        {
            return this.mgr.CreateSerialModbusDevice(id, deviceConfigId, name, busId, serialBusId);
        }

        /// <summary>
        /// Returns null when deviceConfigId matches no configuration.
        /// </summary>
        public ITcpModbusDevice CreateTcpModbusDevice(Guid id, Guid deviceConfigId, string name, System.Net.IPAddress ipAddress, uint portNo)
        {
            return this.mgr.CreateTcpModbusDevice(id, deviceConfigId, name, ipAddress, portNo);
        }

        #endregion IModbusFactory Members
    }
}
