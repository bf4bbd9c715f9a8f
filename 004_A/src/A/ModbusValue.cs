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

namespace A
{
    /// <summary>
    /// Base for one typed device value: holds the current value under a lock, keeps its scaled
    /// double form in bx and turns changes into queued writes and change notifications.
    /// </summary>
    internal abstract class ModbusValue<TValue> : IInternalModbusValue, IModbusValue, IDisposable, IModbusValueByteMapping, INotifyPropertyChanged where TValue : struct, IComparable
    {
        private readonly object syncRoot;
        private readonly ModbusValueConfig config;
        public readonly int bn;

        public readonly IModbusDevice bo;
        public readonly MemoryCellMap bp;
        protected readonly Dictionary<int, CellAddressByteMapping> bq;
        /// <summary>
        /// Values whose next read is rescheduled when this value changes, each paired with its
        /// delay in milliseconds; rebuilt by S.
        /// </summary>
        protected readonly List<Tuple<IInternalModbusValue, long>> br = new List<Tuple<IInternalModbusValue, long>>();
        private TValue currentValue;
        private bool isWritten;
        private int refreshTimeInSeconds;
        private ModbusValueResponseState readResponse;
        private ModbusValueResponseState writeResponse;
        protected double bx;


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
        public abstract TValue N(double scaledValue);

        public abstract double V(TValue value);

        public abstract void E();
        public abstract bool U(TValue newValue, ref TValue storedValue);

        public abstract void T(ref TValue value, bool write);

        public abstract void K(SortedDictionary<ushort, ModbusRegisterValue> cells, bool write);

        public abstract string H(TValue value);

        /// <summary>
        /// Each byte address mapping is handed to bp with its position, counting from 0 in config
        /// order, so that position is the byte index of the value.
        /// </summary>
        internal ModbusValue([NotNull] IModbusDevice device, [NotNull] ModbusValueConfig valueConfig, TValue initialValue, int byteCount)
        {
            syncRoot = new object();
            config = valueConfig ?? throw new ArgumentNullException(@"b");
            bo = device ?? throw new ArgumentNullException(@"a");
            bp = new MemoryCellMap();
            bx = 0.0d;

            isReadable = config.ReadFunction != ModbusReadFunction.None;
            isWritable = config.WriteFunction != ModbusWriteFunction.None;

            bn = byteCount;
            RefreshTimeInSeconds = config.RefreshTimeInSeconds;
            currentValue = initialValue;
            bq = new Dictionary<int, CellAddressByteMapping>();
            isWritten = false;

            readResponse = ModbusValueResponseState.None;
            writeResponse = ModbusValueResponseState.None;

            var byteIndex = 0;
            foreach (IByteAddressMapping byteAddressMapping in valueConfig.ByteAddressMappings)
            {
                bp.MapAddress(byteAddressMapping.Address, byteAddressMapping.MapToValueByte, byteIndex, this);
                byteIndex++;
            }

            // A refresh time of zero means the value is never polled (ticks 0); otherwise the
            // first read is due at once.
            NextReadValueTimeTicks = config.RefreshTimeInSeconds == 0 ? 0 : DateTime.UtcNow.Ticks;
        }

        public void Dispose()
        {
            F();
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
                if (bo is ModbusDeviceBase med) med.RaiseModbusValueResponseStateChanged(this, ReadWriteType.Read, readResponse);
            }
        }

        public ModbusValueResponseState WriteResponse
        {
            get => writeResponse;
            set
            {
                if (writeResponse == value) return;
                writeResponse = value;
                if (bo is ModbusDeviceBase med) med.RaiseModbusValueResponseStateChanged(this, ReadWriteType.Write, writeResponse);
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

                // bx is set before L so listeners notified inside L already read the new scaled
                // value.
                bx = V(value);
                L(value, true);
            }
        }

        public double ScaledValue
        {
            get => bx;
            // Exact double comparison; any different value, however small the gap, is converted
            // back through N and written.
            set
            {
                if (bx == value)
                {
                    return;
                }

                bx = value;
                L(N(bx), true);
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
                D();
            }
        }

        object IModbusValue.Value
        {
            get => Value;
            set => Value = (TValue)value;
        }

        public void M()
        {
            if (IsWritable) E();
        }

        /// <summary>
        /// Resolves the configured identifiers against the device's values. Unknown identifiers are
        /// skipped and a repeated identifier keeps only its first delay.
        /// </summary>
        public void S()
        {
            br.Clear();
            if (config.RefreshReadValuesOnValueChanged.Count == 0) return;
            Dictionary<string, Tuple<IInternalModbusValue, long>> saveCopy = new Dictionary<string, Tuple<IInternalModbusValue, long>>();
            foreach (IValueRefreshTime valueRefreshTime in config.RefreshReadValuesOnValueChanged)
            {
                IInternalModbusValue experimental = (IInternalModbusValue)bo.ModbusValues.GetValueByIdentifier(valueRefreshTime.Identifier);
                if (experimental == null) continue;
                if (saveCopy.ContainsKey(experimental.Identifier)) continue;
                saveCopy.Add(experimental.Identifier, new Tuple<IInternalModbusValue, long>(experimental, valueRefreshTime.TimeInMilliseconds));
            }

            br.AddRange(saveCopy.Values);
        }

        public void L(object value, bool write)
        {
            bx = V((TValue)value);
            L((TValue)value, write);
        }

        /// <summary>
        /// Rejects byte indexes outside 0..bn-1; a mapping for an index already held replaces the
        /// old one.
        /// </summary>
        public bool J(CellAddressByteMapping mapping)
        {
            if (mapping == null || mapping.ByteIndex >= bn) return false;
            lock (syncRoot)
            {
                if (bq.ContainsKey(mapping.ByteIndex))
                {
                    bq.Remove(mapping.ByteIndex);
                }

                bq.Add(mapping.ByteIndex, mapping);
            }

            return true;
        }

        public void F()
        {
            lock (syncRoot)
            {
                bq.Clear();
            }
        }

        public void D()
        {
            // Reads are scheduled only for readable values with a positive refresh time; for
            // example 5 s adds 50,000,000 ticks to now. Zero means not scheduled.
            NextReadValueTimeTicks = IsReadable && RefreshTimeInSeconds > 0 ? DateTime.UtcNow.Ticks + RefreshTimeInSeconds * TimeSpan.TicksPerSecond : 0;
        }

        public void O(bool written)
        {
            isWritten = written;
        }

        /// <summary>
        /// Packs value bytes into register cells: byte i goes to the low or high half of its mapped
        /// address. Nothing is queued if the byte count differs from the mapping count, the value
        /// is not writable, or any index from 0 to bn-1 has no mapping.
        /// </summary>
        protected void L(byte[] bytes)
        {
            // BitConverter gives the least significant byte first on little-endian machines, while
            // byte index 0 is the most significant byte of the value.
            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
            if (bytes.Length != bq.Count || config.WriteFunction == ModbusWriteFunction.None) return;
            // Sorted by address so the cells of one write come out in register order.
            SortedDictionary<ushort, ModbusRegisterValue> saveDictionary = new SortedDictionary<ushort, ModbusRegisterValue>();
            for (var i = 0; i < bn; i++)
            {
                if (!bq.TryGetValue(i, out CellAddressByteMapping cell))
                {
                    return;
                }

                if (!saveDictionary.TryGetValue(cell.ModbusAddress, out ModbusRegisterValue ccd))
                {
                    ccd = new ModbusRegisterValue(cell.ModbusAddress);
                    saveDictionary.Add(ccd.Address, ccd);
                }

                switch (cell.ByteMapping)
                {
                    case HighLow.Low:
                        ccd.LowByte = bytes[i];
                        break;
                    case HighLow.High:
                        ccd.HighByte = bytes[i];
                        break;
                }
            }

            // The write is queued only on ModbusDeviceBase devices, but the value counts as written either way.
            if (bo is ModbusDeviceBase oed)
                oed.EnqueueCommand(new WriteModbusValueCommand(this, config.WriteFunction, saveDictionary));
            isWritten = true;
        }

        /// <summary>
        /// Gathers the value bytes from the registers read: byte i comes from the half of the
        /// register that mapping i names, byte 0 being the most significant byte. The bytes are
        /// returned in BitConverter order. False when a mapping or its register is missing.
        /// </summary>
        protected bool TryGetValueBytes(SortedDictionary<ushort, ModbusRegisterValue> cells, out byte[] bytes)
        {
            bytes = new byte[bn];
            if (cells == null) return false;
            lock (syncRoot)
            {
                for (var i = 0; i < bn; i++)
                {
                    if (!bq.TryGetValue(i, out CellAddressByteMapping mapping) || !cells.TryGetValue(mapping.ModbusAddress, out ModbusRegisterValue cell))
                    {
                        return false;
                    }

                    bytes[i] = cell.GetByte(mapping.ByteMapping);
                }
            }

            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return true;
        }

        protected virtual void Q([CallerMemberName] string propertyName = null)
        {
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void L(TValue value, bool write)
        {
            // A write request on a value without a write function becomes a plain local update.
            write = write && config.WriteFunction != ModbusWriteFunction.None;

            bool isChanged;
            lock (syncRoot)
            {
                isChanged = U(value, ref currentValue);

                // The first write after a reset is forced through even when U reports no change,
                // so the device gets its initial value.
                if (write && !isWritten)
                {
                    isWritten = true;
                    isChanged = true;
                }
            }

            if (!isChanged) return;
            T(ref currentValue, write);
            Q(nameof(Value));
            Q(nameof(ScaledValue));
            // Dependent reads are rescheduled to run after their configured delays.
            UpdateDependentReadTimes();
            if (bo is ModbusDeviceBase med)
                med.RaiseModbusValueChanged(this);
        }

        private void UpdateDependentReadTimes()
        {
            foreach (Tuple<IInternalModbusValue, long> tuple in br)
            {
                if (tuple.Item1.IsReadable)
                {
                    tuple.Item1.NextReadValueTimeTicks = DateTime.UtcNow.Ticks + TimeSpan.TicksPerMillisecond * tuple.Item2;
                }
            }
        }
    }
}
