using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Torverex.Modbus;
using Torverex.Modbus.Annotations;
using Torverex.Modbus.Commands;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;

namespace Torverex.Modbus
{
    /// <summary>
    /// Base for one typed device value: holds the current value under a lock, keeps its scaled
    /// double form in scaledValue and turns changes into queued writes and change notifications.
    /// </summary>
    internal abstract class ModbusValue<TValue> : IInternalModbusValue, IModbusValue, IDisposable, IModbusValueByteMapping, INotifyPropertyChanged where TValue : struct, IComparable
    {
        private readonly object syncRoot;
        private readonly ModbusValueConfig config;
        public readonly int ByteCount;

        public readonly IModbusDevice Device;
        public readonly MemoryCellMap CellMap;
        protected readonly Dictionary<int, CellAddressByteMapping> byteToCellMappings;
        /// <summary>
        /// Values whose next read is rescheduled when this value changes, each paired with its
        /// delay in milliseconds; rebuilt by InitializeRefreshReadValuesOnValueChanged.
        /// </summary>
        protected readonly List<Tuple<IInternalModbusValue, long>> refreshReadValuesOnValueChanged = new List<Tuple<IInternalModbusValue, long>>();
        private TValue currentValue;
        private bool isWritten;
        private int refreshTimeInSeconds;
        private ModbusValueResponseState readResponse;
        private ModbusValueResponseState writeResponse;
        protected double scaledValue;


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long nextReadValueTimeTicks;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool isReadable;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool isWritable;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// Lock-free subscribe and unsubscribe: the combined delegate is swapped in only if the
        /// field still holds the handler it was built from, otherwise the loop retries with the
        /// newer handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler originalHandler;
                PropertyChangedEventHandler currentHandler = propertyChanged;
                do
                {
                    originalHandler = currentHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(originalHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref propertyChanged, newHandler, originalHandler);
                } while (originalHandler != currentHandler);
            }
            remove
            {
                PropertyChangedEventHandler originalHandler;
                PropertyChangedEventHandler currentHandler = propertyChanged;
                do
                {
                    originalHandler = currentHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(originalHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref propertyChanged, newHandler, originalHandler);
                } while (originalHandler != currentHandler);
            }
        }
        public abstract TValue GetValueFromScaledValue(double scaledValue);

        public abstract double GetScaledValueFromValue(TValue value);

        public abstract void OnForceWriteValue();
        public abstract bool OnSetValue(TValue newValue, ref TValue storedValue);

        public abstract void OnValueChanged(ref TValue value, bool write);

        public abstract void UpdateValue(SortedDictionary<ushort, ModbusRegisterValue> cells, bool write);

        public abstract string ConvertValueToHexString(TValue value);

        /// <summary>
        /// Each byte address mapping is handed to CellMap with its position, counting from 0 in config
        /// order, so that position is the byte index of the value.
        /// </summary>
        internal ModbusValue([NotNull] IModbusDevice device, [NotNull] ModbusValueConfig valueConfig, TValue initialValue, int byteCount)
        {
            syncRoot = new object();
            config = valueConfig ?? throw new ArgumentNullException(@"b");
            Device = device ?? throw new ArgumentNullException(@"a");
            CellMap = new MemoryCellMap();
            scaledValue = 0.0d;

            isReadable = config.ReadFunction != ModbusReadFunction.None;
            isWritable = config.WriteFunction != ModbusWriteFunction.None;

            ByteCount = byteCount;
            RefreshTimeInSeconds = config.RefreshTimeInSeconds;
            currentValue = initialValue;
            byteToCellMappings = new Dictionary<int, CellAddressByteMapping>();
            isWritten = false;

            readResponse = ModbusValueResponseState.None;
            writeResponse = ModbusValueResponseState.None;

            var byteIndex = 0;
            foreach (IByteAddressMapping byteAddressMapping in valueConfig.ByteAddressMappings)
            {
                CellMap.MapAddress(byteAddressMapping.Address, byteAddressMapping.MapToValueByte, byteIndex, this);
                byteIndex++;
            }

            // A refresh time of zero means the value is never polled (ticks 0); otherwise the
            // first read is due at once.
            NextReadValueTimeTicks = config.RefreshTimeInSeconds == 0 ? 0 : DateTime.UtcNow.Ticks;
        }

        public void Dispose()
        {
            ClearByteToCellMappings();
        }

        public long NextReadValueTimeTicks
        {
            get => nextReadValueTimeTicks;
            set => nextReadValueTimeTicks = value;
        }

        [NotNull]
        public IValueConfig ValueConfig
        {
            get => config;
        }

        public bool IsReadable
        {
            get => isReadable;
        }

        public bool IsWritable
        {
            get => isWritable;
        }

        public ModbusValueResponseState ReadResponse
        {
            get => readResponse;
            set
            {
                // Repeated equal states are dropped so the device sees only real transitions.
                if (readResponse == value) return;
                readResponse = value;
                if (Device is ModbusDeviceBase deviceBase) deviceBase.RaiseModbusValueResponseStateChanged(this, ReadWriteType.Read, readResponse);
            }
        }

        public ModbusValueResponseState WriteResponse
        {
            get => writeResponse;
            set
            {
                if (writeResponse == value) return;
                writeResponse = value;
                if (Device is ModbusDeviceBase deviceBase) deviceBase.RaiseModbusValueResponseStateChanged(this, ReadWriteType.Write, writeResponse);
            }
        }

        public TValue Value
        {
            get
            {
                lock (syncRoot)
                {
                    return currentValue;
                }
            }
            // After a first write, setting an equal value does nothing; before one, even an equal
            // value goes through so the first write is still queued.
            set
            {
                if (isWritten && value.CompareTo(currentValue) == 0)
                {
                    return;
                }

                // scaledValue is set before SetInternalTypedValue so listeners notified inside it
                // already read the new scaled value.
                scaledValue = GetScaledValueFromValue(value);
                SetInternalTypedValue(value, true);
            }
        }

        public double ScaledValue
        {
            get => scaledValue;
            // Exact double comparison; any different value, however small the gap, is converted
            // back through GetValueFromScaledValue and written.
            set
            {
                if (scaledValue == value)
                {
                    return;
                }

                scaledValue = value;
                SetInternalTypedValue(GetValueFromScaledValue(scaledValue), true);
            }
        }

        public double ScaleFactor
        {
            get => config.ScaleFactor;
        }

        public string Identifier
        {
            get => config.Identifier;
        }

        public int RefreshTimeInSeconds
        {
            get => refreshTimeInSeconds;
            set
            {
                if (refreshTimeInSeconds == value) return;
                refreshTimeInSeconds = value;
                RefreshNextReadValueTimeTicks();
            }
        }

        object IModbusValue.Value
        {
            get => Value;
            set => Value = (TValue)value;
        }

        public void ForceWriteValue()
        {
            if (IsWritable) OnForceWriteValue();
        }

        /// <summary>
        /// Resolves the configured identifiers against the device's values. Unknown identifiers are
        /// skipped and a repeated identifier keeps only its first delay.
        /// </summary>
        public void InitializeRefreshReadValuesOnValueChanged()
        {
            refreshReadValuesOnValueChanged.Clear();
            if (config.RefreshReadValuesOnValueChanged.Count == 0) return;
            Dictionary<string, Tuple<IInternalModbusValue, long>> refreshValuesByIdentifier = new Dictionary<string, Tuple<IInternalModbusValue, long>>();
            foreach (IValueRefreshTime valueRefreshTime in config.RefreshReadValuesOnValueChanged)
            {
                IInternalModbusValue modbusValue = (IInternalModbusValue)Device.ModbusValues.GetValueByIdentifier(valueRefreshTime.Identifier);
                if (modbusValue == null) continue;
                if (refreshValuesByIdentifier.ContainsKey(modbusValue.Identifier)) continue;
                refreshValuesByIdentifier.Add(modbusValue.Identifier, new Tuple<IInternalModbusValue, long>(modbusValue, valueRefreshTime.TimeInMilliseconds));
            }

            refreshReadValuesOnValueChanged.AddRange(refreshValuesByIdentifier.Values);
        }

        public void SetInternalTypedValue(object value, bool write)
        {
            scaledValue = GetScaledValueFromValue((TValue)value);
            SetInternalTypedValue((TValue)value, write);
        }

        /// <summary>
        /// Rejects byte indexes outside 0..ByteCount-1; a mapping for an index already held replaces the
        /// old one.
        /// </summary>
        public bool AddByteToMemoryCellMapping(CellAddressByteMapping mapping)
        {
            if (mapping == null || mapping.ByteIndex >= ByteCount) return false;
            lock (syncRoot)
            {
                if (byteToCellMappings.ContainsKey(mapping.ByteIndex))
                {
                    byteToCellMappings.Remove(mapping.ByteIndex);
                }

                byteToCellMappings.Add(mapping.ByteIndex, mapping);
            }

            return true;
        }

        public void ClearByteToCellMappings()
        {
            lock (syncRoot)
            {
                byteToCellMappings.Clear();
            }
        }

        public void RefreshNextReadValueTimeTicks()
        {
            // Reads are scheduled only for readable values with a positive refresh time; for
            // example 5 s adds 50,000,000 ticks to now. Zero means not scheduled.
            NextReadValueTimeTicks = IsReadable && RefreshTimeInSeconds > 0 ? DateTime.UtcNow.Ticks + RefreshTimeInSeconds * TimeSpan.TicksPerSecond : 0;
        }

        public void SetWritten(bool written)
        {
            isWritten = written;
        }

        /// <summary>
        /// Packs value bytes into register cells: byte i goes to the low or high half of its mapped
        /// address. Nothing is queued if the byte count differs from the mapping count, the value
        /// is not writable, or any index from 0 to ByteCount-1 has no mapping.
        /// </summary>
        protected void CreateAndEnqueueWriteModbusValueCommand(byte[] bytes)
        {
            // BitConverter gives the least significant byte first on little-endian machines, while
            // byte index 0 is the most significant byte of the value.
            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
            if (bytes.Length != byteToCellMappings.Count || config.WriteFunction == ModbusWriteFunction.None) return;
            // Sorted by address so the cells of one write come out in register order.
            SortedDictionary<ushort, ModbusRegisterValue> registerValues = new SortedDictionary<ushort, ModbusRegisterValue>();
            for (var i = 0; i < ByteCount; i++)
            {
                if (!byteToCellMappings.TryGetValue(i, out CellAddressByteMapping cell))
                {
                    return;
                }

                if (!registerValues.TryGetValue(cell.ModbusAddress, out ModbusRegisterValue registerValue))
                {
                    registerValue = new ModbusRegisterValue(cell.ModbusAddress);
                    registerValues.Add(registerValue.Address, registerValue);
                }

                switch (cell.ByteMapping)
                {
                    case HighLow.Low:
                        registerValue.LowByte = bytes[i];
                        break;
                    case HighLow.High:
                        registerValue.HighByte = bytes[i];
                        break;
                }
            }

            // The write is queued only on ModbusDeviceBase devices, but the value counts as written either way.
            if (Device is ModbusDeviceBase deviceBase)
                deviceBase.EnqueueCommand(new WriteModbusValueCommand(this, config.WriteFunction, registerValues));
            isWritten = true;
        }

        /// <summary>
        /// Gathers the value bytes from the registers read: byte i comes from the half of the
        /// register that mapping i names, byte 0 being the most significant byte. The bytes are
        /// returned in BitConverter order. False when a mapping or its register is missing.
        /// </summary>
        protected bool TryGetValueBytes(SortedDictionary<ushort, ModbusRegisterValue> cells, out byte[] bytes)
        {
            bytes = new byte[ByteCount];
            if (cells == null) return false;
            lock (syncRoot)
            {
                for (var i = 0; i < ByteCount; i++)
                {
                    if (!byteToCellMappings.TryGetValue(i, out CellAddressByteMapping mapping) || !cells.TryGetValue(mapping.ModbusAddress, out ModbusRegisterValue cell))
                    {
                        return false;
                    }

                    bytes[i] = cell.GetByte(mapping.ByteMapping);
                }
            }

            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void SetInternalTypedValue(TValue value, bool write)
        {
            // A write request on a value without a write function becomes a plain local update.
            write = write && config.WriteFunction != ModbusWriteFunction.None;

            bool isChanged;
            lock (syncRoot)
            {
                isChanged = OnSetValue(value, ref currentValue);

                // The first write after a reset is forced through even when OnSetValue reports no change,
                // so the device gets its initial value.
                if (write && !isWritten)
                {
                    isWritten = true;
                    isChanged = true;
                }
            }

            if (!isChanged) return;
            OnValueChanged(ref currentValue, write);
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(ScaledValue));
            // Dependent reads are rescheduled to run after their configured delays.
            UpdateDependentReadTimes();
            if (Device is ModbusDeviceBase deviceBase)
                deviceBase.RaiseModbusValueChanged(this);
        }

        private void UpdateDependentReadTimes()
        {
            foreach (Tuple<IInternalModbusValue, long> tuple in refreshReadValuesOnValueChanged)
            {
                if (tuple.Item1.IsReadable)
                {
                    tuple.Item1.NextReadValueTimeTicks = DateTime.UtcNow.Ticks + TimeSpan.TicksPerMillisecond * tuple.Item2;
                }
            }
        }
    }
}
