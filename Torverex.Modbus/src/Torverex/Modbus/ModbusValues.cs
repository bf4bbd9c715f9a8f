using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;

namespace Torverex.Modbus
{
    /// <summary>
    /// The values of one device, indexed by identifier and kept in insertion order; every change to
    /// these collections takes syncRoot.
    /// </summary>
    internal sealed class ModbusValues : IModbusValues
    {
        private readonly object syncRoot = new object();
        private readonly Dictionary<string, IModbusValue> valuesByIdentifier;

        private readonly List<IModbusValue> values;


        private readonly Dictionary<string, List<IModbusValue>> compoundValues;
        public readonly IModbusDevice Device;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyList<IModbusValue> readOnlyValues;

        public ModbusValues(IModbusDevice device, IValueConfigs valueConfigs)
        {
            if (valueConfigs == null)
            {
                throw new ArgumentNullException(@"Config must be set for this device.");
            }

            Device = device;
            compoundValues = new Dictionary<string, List<IModbusValue>>();
            valuesByIdentifier = new Dictionary<string, IModbusValue>();
            values = new List<IModbusValue>();
            readOnlyValues = values.AsReadOnly();
            AddValuesFromConfigs(valueConfigs);
        }

        public IReadOnlyList<IModbusValue> Values
        {
            get => readOnlyValues;
        }

        public void Dispose()
        {
            lock (syncRoot)
            {
                foreach (IModbusValue modbusValue in values)
                {
                    modbusValue.Dispose();
                }

                values.Clear();
                compoundValues.Clear();
                valuesByIdentifier.Clear();
            }
        }

        public bool AddValue(IModbusValue value)
        {
            lock (syncRoot)
            {
                // Identifiers are unique; a second value with the same identifier is refused and
                // false is returned.
                if (valuesByIdentifier.ContainsKey(value.Identifier)) return false;
                valuesByIdentifier.Add(value.Identifier, value);
                values.Add(value);
            }

            return true;
        }

        public bool RemoveValue(string identifier)
        {
            lock (syncRoot)
            {
                if (valuesByIdentifier.Remove(identifier))
                {
                    for (var i = 0; i < values.Count; i++)
                    {
                        IModbusValue value = values[i];
                        if (value == null || value.Identifier != identifier) continue;
                        values.RemoveAt(i);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only ModbusValueConfig configs produce a value; any other config yields null, which
        /// AddValuesFromConfigs skips. An unlisted value type throws.
        /// </summary>
        public IModbusValue CreateModbusValueByValueConfig(IValueConfig valueConfig)
        {
            IModbusValue result = null;
            if (valueConfig is ModbusValueConfig dataConfig)
            {
                switch (valueConfig.ValueType)
                {
                    case ModbusValueType.Bool:
                        result = new BooleanAttribute(Device, dataConfig, false);
                        break;
                    case ModbusValueType.UInt16:
                        result = new UInt16Attribute(Device, dataConfig, default(ushort));
                        break;
                    case ModbusValueType.Int16:
                        result = new Int16Attribute(Device, dataConfig, default(short));
                        break;
                    case ModbusValueType.UInt32:
                        result = new UInt32Attribute(Device, dataConfig, default(uint));
                        break;
                    case ModbusValueType.Int32:
                        result = new Int32Attribute(Device, dataConfig, default(int));
                        break;
                    case ModbusValueType.Float32:
                        result = new FloatAttribute(Device, dataConfig, default(float));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return result;
        }

        public IModbusValue GetValueByIdentifier(string identifier)
        {
            lock (syncRoot)
            {
                if (valuesByIdentifier.TryGetValue(identifier, out IModbusValue value))
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Registers a named group of existing values. Unknown identifiers are left out, so the
        /// group may be shorter than the array or empty. A name can be registered only once.
        /// </summary>
        public List<IModbusValue> AddCompoundValue(string compoundIdentifier, string[] identifiers)
        {
            if (string.IsNullOrWhiteSpace(compoundIdentifier))
            {
                throw new ArgumentOutOfRangeException(@"compoundIdentifier", @"CompoundIdentifier cannot be null or empty.");
            }

            if (identifiers == null)
            {
                throw new ArgumentNullException(@"compoundIdentifier", @"Array of identifiers cannot be empty.");
            }

            if (identifiers.Length == 0)
            {
                throw new ArgumentOutOfRangeException(@"compoundIdentifier", @"Array of identifiers cannot be empty.");
            }

            List<IModbusValue> compoundValueList = new List<IModbusValue>();
            lock (syncRoot)
            {
                if (compoundValues.ContainsKey(compoundIdentifier))
                {
                    throw new ArgumentException(@"CompoundIdentifier: " + compoundIdentifier + @" does already exists.", @"compoundIdentifier");
                }

                foreach (string item in identifiers)
                {
                    if (valuesByIdentifier.TryGetValue(item, out IModbusValue value))
                    {
                        compoundValueList.Add(value);
                    }
                }

                compoundValues.Add(compoundIdentifier, compoundValueList);
            }

            return compoundValueList;
        }

        public IModbusValue CreateModbusValueByDataType(string identifier
                            , ModbusValueType valueType
                            , ModbusReadFunction readFunction
                            , ModbusWriteFunction writeFunction
                            , int byteCount
                            , ByteAddressMapping[] byteAddressMappings
                            , IValueRefreshTime[] refreshReadValues
                            , int refreshTimeInSeconds
                            , double scaleFactor)
        {
            return CreateModbusValueByValueConfig(ModbusValueConfig.DataTypeToValueConfig(identifier, valueType, readFunction, writeFunction, byteCount, byteAddressMappings, refreshReadValues, refreshTimeInSeconds, scaleFactor));
        }

        /// <summary>
        /// Called after all values exist, because InitializeRefreshReadValuesOnValueChanged looks up other values by identifier.
        /// </summary>
        public void InitializeAllRefreshReadValuesOnValueChanged()
        {
            foreach (IModbusValue value in values)
            {
                if (value is IInternalModbusValue internalValue)
                {
                    internalValue.InitializeRefreshReadValuesOnValueChanged();
                }
            }
        }

        /// <summary>
        /// Returns the earliest scheduled read time among readable values, or long.MaxValue if
        /// none, and true only when that time has already passed.
        /// </summary>
        public bool GetOldestReadValueTimeTicks(out long nextReadTicks)
        {
            var result = false;
            long earliestReadTicks = long.MaxValue;
            lock (syncRoot)
            {
                foreach (IModbusValue value in Values)
                {
                    if (!value.IsReadable) continue;
                    if (value.NextReadValueTimeTicks == 0) continue;
                    if (earliestReadTicks <= value.NextReadValueTimeTicks) continue;
                    earliestReadTicks = value.NextReadValueTimeTicks;
                    result = true;
                }
            }

            nextReadTicks = earliestReadTicks;
            return result && earliestReadTicks < DateTime.UtcNow.Ticks;
        }


        /// <summary>
        /// Picks the readable value with the earliest scheduled read, returned only if it is
        /// already due; on equal times the first in list order wins.
        /// </summary>
        internal IModbusValue GetNextReadableUpdateItem()
        {
            IModbusValue result = null;
            long earliestReadTicks = long.MaxValue;
            lock (syncRoot)
            {
                foreach (IModbusValue modbusValue in values)
                {
                    if (!modbusValue.IsReadable)
                    {
                        continue;
                    }

                    if (modbusValue.NextReadValueTimeTicks == 0)
                    {
                        continue;
                    }

                    if (earliestReadTicks <= modbusValue.NextReadValueTimeTicks) continue;
                    result = modbusValue;
                    earliestReadTicks = modbusValue.NextReadValueTimeTicks;
                }
            }

            return result != null && result.NextReadValueTimeTicks < DateTime.UtcNow.Ticks ? result : null;
        }


        /// <summary>
        /// resetReadTimes clears write states and makes every polled value due now; rewriteValues
        /// clears read states and the written flag and queues each writable value again.
        /// </summary>
        internal void ReUpdateAllValues(bool resetReadTimes, bool rewriteValues)
        {
            lock (syncRoot)
            {
                long utcTicks = DateTime.UtcNow.Ticks;
                for (var i = 0; i < values.Count; i++)
                {
                    if (!(values[i] is IInternalModbusValue internalValue)) continue;
                    if (resetReadTimes)
                    {
                        internalValue.WriteResponse = ModbusValueResponseState.None;
                        values[i].NextReadValueTimeTicks = internalValue.RefreshTimeInSeconds == 0 ? 0 : utcTicks;
                    }

                    if (!rewriteValues) continue;
                    internalValue.ReadResponse = ModbusValueResponseState.None;
                    internalValue.SetWritten(false);
                    internalValue.ForceWriteValue();
                }
            }
        }

        private void AddValuesFromConfigs(IValueConfigs valueConfigs)
        {
            foreach (IValueConfig valueConfig in valueConfigs.Configs)
            {
                IModbusValue modbusValue = CreateModbusValueByValueConfig(valueConfig);
                if (modbusValue == null) continue;
                AddValue(modbusValue);
            }
        }
    }
}
