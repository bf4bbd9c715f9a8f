/*
 * Builds configuration objects and devices for callers that only see the interfaces. Value configs
 * accept only the concrete ByteAddressMapping type that CreateByteAddressMapping produces, and
 * device configs need a non-empty id. When either rule is broken the method returns null instead
 * of throwing. Serial device creation is handed to the owning ModbusManager, which looks up the
 * device config and sets the bus fields.
 */
using System;
using System.Collections.Generic;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;

namespace Torverex.Modbus.Modbus
{
    internal class ModbusFactory : IModbusFactory
    {
        /// <summary>
        /// The owner is passed in by ModbusManager's constructor and is used only to create serial
        /// devices.
        /// </summary>
        private readonly ModbusManager _modbusManager;

        internal ModbusFactory(ModbusManager modbusManager)
        {
            _modbusManager = modbusManager;
        }

        public IValueConfig CreateValueConfig(string identifier,
            string unit,
            string description,
            ModbusValueType valueType,
            ModbusReadFunction readFunction,
            ModbusWriteFunction writeFunction,
            int refreshTimeInSeconds,
            IByteAddressMapping[] addressMappings,
            IValueRefreshTime[] refreshReadValuesOnValueChanged,
            int responseTimeoutInMilliseconds,
            double scaleFactor,
            string scaledUnit)
        {
            var mappings = new List<ByteAddressMapping>();
            // A mapping from any other implementation of IByteAddressMapping makes the whole call
            // return null, so one foreign entry rejects the config.
            foreach (var mapping in addressMappings)
            {
                if (mapping is ByteAddressMapping mp)
                {
                    mappings.Add(mp);
                }
                else
                {
                    return null;
                }
            }           

            var valueConfig = ValueConfig.Create(identifier,
                valueType,
                readFunction,
                writeFunction,
                refreshTimeInSeconds,
                // ReSharper disable once CoVariantArrayConversion
                mappings.ToArray(),
                refreshReadValuesOnValueChanged,
                responseTimeoutInMilliseconds,
                scaleFactor);

            // Unit, ScaledUnit and Description are not part of ValueConfig.Create, so they are set
            // on the returned object afterwards.
            valueConfig.Unit = unit;
            valueConfig.ScaledUnit = scaledUnit;
            valueConfig.Description = description;

            return valueConfig;
        }

        public IValueRefreshTime CreateValueRefreshTime(string identifier,
            long timeInSeconds)
        {
            return new ValueRefreshTime(identifier, timeInSeconds);
        }

        public IValueConfigGroup CreateValueConfigGroup(string identifier,
            string[] valueIdentifiers)
        {
            return new ValueConfigGroup(identifier, valueIdentifiers);
        }

        public IByteAddressMapping CreateByteAddressMapping(ushort address,
            HighLow mapToValueByte)
        {
            return new ByteAddressMapping(address, mapToValueByte);
        }

        public IDeviceConfig CreateDeviceConfig(Guid id,
            string name,
            int responseTimeoutInMilliseconds)
        {
            // Guid.Empty is refused with null; any other id, including one already in use, goes to
            // the constructor.
            if (id == Guid.Empty)
            {
                return null;
            }

            var deviceConfig = new DeviceConfig(id, name, responseTimeoutInMilliseconds);

            return deviceConfig;
        }

        public ISerialModbusDevice CreateSerialModbusDevice(
            Guid id,
            Guid deviceConfigId,
            string name,
            byte busId,
            Guid serialBusId)
        {
            // Returns null when deviceConfigId names no config known to the manager's
            // DeviceConfigs.
            return _modbusManager.CreateSerialModbusDevice(id, deviceConfigId, name, busId, serialBusId);
        }
    }
}
