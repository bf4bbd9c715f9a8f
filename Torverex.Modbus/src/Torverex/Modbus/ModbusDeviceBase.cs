using A;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Torverex.Base.Collections;
using Torverex.Modbus;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;
using Torverex.Modbus.Modbus;
namespace Torverex.Modbus
{
    /// <summary>
    /// Shared device logic: tracks name and active state, queues commands, groups register
    /// addresses into requests and raises value, state and frame events.
    /// </summary>
    internal abstract class ModbusDeviceBase : IModbusDevice, INotifyPropertyChanged, IDisposable
    {
        private readonly ModbusValues modbusValues;
        private readonly LimitedConcurrentQueue<WriteModbusValueCommand> pendingCommands;
        private readonly int responseTimeoutInMilliseconds;
        private ModbusValueCommands currentRequest;
        private bool disposed;
        private bool isActive;
        private string name;
        private bool canDoValueProcessing;
        private long valueProcessingBlockedUntilTicks;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly LimitedConcurrentQueue<ModbusResponse> responseCommands;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Guid id;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Guid deviceConfigId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ModbusProtocolType protocolType;
        /// <summary>
        /// Starts true so the first re-update request is swallowed. Activating the device is one
        /// such request.
        /// </summary>
        private bool skipNextUpdate = true;
        protected ModbusDeviceBase(Guid id, IDeviceConfig deviceConfig, ModbusProtocolType protocolType, string name)
        {
            this.id = id;
            deviceConfigId = deviceConfig.Id;
            this.protocolType = protocolType;
            this.name = name;
            canDoValueProcessing = false;
            valueProcessingBlockedUntilTicks = 0L;
            responseTimeoutInMilliseconds = deviceConfig.ResponseTimeoutInMilliseconds;
            modbusValues = new ModbusValues(this, deviceConfig.ValueConfigs);
            modbusValues.InitializeAllRefreshReadValuesOnValueChanged();
            // Bounded queues: 10 parsed responses and 100 pending commands.
            responseCommands = new LimitedConcurrentQueue<ModbusResponse>(10, false);
            pendingCommands = new LimitedConcurrentQueue<WriteModbusValueCommand>(100, false);
        }

        /// <summary>
        /// Passing !disposed makes a second Dispose call do nothing.
        /// </summary>
        public void Dispose() { Dispose(!disposed); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposed = true;
                IsActive = false;
                ModbusValues.Dispose();
            }
        }
        public LimitedConcurrentQueue<ModbusResponse> ResponseCommands => responseCommands;
        public string Name
        {
            get => name;
            set { if (name == value) return; name = value; OnPropertyChanged(XUD.K(70)); }
        }
        public IModbusValues ModbusValues => modbusValues;
        public bool IsActive
        {
            get => isActive;
            // Switching on triggers a re-read and re-write of all values, subject to
            // skipNextUpdate.
            set { if (isActive == value) return; isActive = value; if (isActive) ReUpdateAllValues(true, true); }
        }
        public Guid Id => id;
        public Guid DeviceConfigId => deviceConfigId;
        public ModbusProtocolType ProtocolType => protocolType;

        internal event EventHandler WorkAvailable;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<IModbusValueChangedEventArgs> ModbusValueChanged;
        public event EventHandler<IModbusValueResponseStateChangedEventArgs> ModbusValueResponseStateChanged;
        public event EventHandler<DataFameEventArgs> SendDataFrameToDevice;

        /// <summary>
        /// Reports false while a delay set through SetCanDoValueProcessing is still running. Once
        /// it has elapsed, the deadline is cleared so later calls skip the clock check.
        /// </summary>
        public bool CanDoValueProcessing()
        {
            if (canDoValueProcessing && valueProcessingBlockedUntilTicks > 0L)
            {
                if (valueProcessingBlockedUntilTicks > DateTime.UtcNow.Ticks) { return (false); }
                valueProcessingBlockedUntilTicks = 0L;
            }
            return (canDoValueProcessing);
        }
        public void RaiseModbusValueChanged(IModbusValue modbusValue)
        { if (modbusValue == null) return; ModbusValueChanged?.Invoke(this, new ModbusValueChangedEventArgs(modbusValue)); }
        public void RaiseModbusValueResponseStateChanged(IModbusValue modbusValue, ReadWriteType readWriteType, ModbusValueResponseState responseState)
        { if (modbusValue == null) return; ModbusValueResponseStateChanged?.Invoke(this, new ModbusValueResponseStateChangedEventArgs(modbusValue, readWriteType, responseState)); }
        public void ReUpdateAllValues(bool readValues, bool writeValues) { if (IsActive) { if (skipNextUpdate) skipNextUpdate = false; else modbusValues.ReUpdateAllValues(readValues, writeValues); } }
        public void ClearCommands() { pendingCommands.Clear(); currentRequest = null; }
        public void ReceiveDataFrameFromDevice(byte[] data) { if (IsActive) HandleIncomingData(data); }
        public void EnqueueCommand(WriteModbusValueCommand command) { pendingCommands.Enqueue(command); WorkAvailable?.Invoke(this, EventArgs.Empty); }
        public void ProcessOutgoingData(byte[] data) { if (IsActive) HandleOutgoingData(data); }
        public bool TryGetNextValueTime(out long ticks) => modbusValues.GetOldestReadValueTimeTicks(out ticks);
        public bool TryGetNextCommandTime(out long ticks)
        {
            if (pendingCommands.TryPeek(out WriteModbusValueCommand command))
            {
                ticks = command.CreatedAtTimeTicks;
                return (true);
            }
            // With no pending command, long.MaxValue means nothing is due.
            ticks = long.MaxValue;
            return (false);
        }
        /// <summary>
        /// Picks the next request: the oldest queued write first, else the readable value whose
        /// read is due. A write that yields no request is dropped and a read is tried instead.
        /// Returns false, with no current request, when there is nothing to do or processing is
        /// not allowed.
        /// </summary>
        public bool SelectNextRequest()
        {
            currentRequest = null;
            if (!CanDoValueProcessing()) return (false);
            if (pendingCommands.TryDequeue(out WriteModbusValueCommand command)) currentRequest = CreateWriteRequest(command, responseTimeoutInMilliseconds);
            if (currentRequest != null) return (true);
            IModbusValue modbusValue = modbusValues.GetNextReadableUpdateItem();
            if (modbusValue != null) currentRequest = CreateReadRequest(modbusValue, responseTimeoutInMilliseconds);
            return (currentRequest != null);
        }
        /// <summary>
        /// Returns false only when the current request is abandoned. The request is then cleared
        /// and queued responses are dropped, so late replies cannot match it. Otherwise delay is 0
        /// or 100 depending on the request state.
        /// </summary>
        public bool UpdateRequestState(out int delay)
        {
            delay = 0;
            if (currentRequest != null)
            {
                switch (currentRequest.ProcessNextCommand(this))
                {
                    case ModbusValueCommands.RequestState.Finished: delay = 0; break;
                    case ModbusValueCommands.RequestState.Pending: delay = 100; break;
                    case ModbusValueCommands.RequestState.Error: currentRequest?.ModbusValue.RefreshNextReadValueTimeTicks(); currentRequest = null; ResponseCommands.Clear(); return false;
                }
            }
            return (true);
        }
        protected void SendDataFrame(byte[] data)
        {
            if (IsActive && data != null && data.Length != 0)
            {
                SendDataFrameToDevice?.Invoke(this, new DataFameEventArgs(data));
            }
        }
        protected abstract void HandleOutgoingData(byte[] data);
        protected abstract void HandleIncomingData(byte[] data);
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        internal void ProcessOutgoingDataUnchecked(byte[] data) => HandleOutgoingData(data);
        internal void HandleResponse(byte[] data)
        {
            // Replies are dropped when empty or when no request is outstanding, since the
            // request's function code is needed to parse them.
            if (data.Length == 0) return;
            ModbusCommand request = currentRequest?.GetCurrentCommand();
            if (request == null) { return; }
            ModbusResponse response = ModbusResponseFactory.CreateResponse(request.FunctionCode, data);
            if (response != null) { ResponseCommands.Enqueue(response); WorkAvailable?.Invoke(this, EventArgs.Empty); }
        }
        void IModbusDevice.SetCanDoValueProcessing(bool canDoValueProcessing, long delayInMilliseconds)
        {
            this.canDoValueProcessing = canDoValueProcessing;
            // Milliseconds to ticks: 1 ms is 10000 ticks, so 250 ms blocks processing for
            // 2,500,000 ticks.
            if (this.canDoValueProcessing) valueProcessingBlockedUntilTicks = DateTime.UtcNow.Ticks + delayInMilliseconds * TimeSpan.TicksPerMillisecond;
            else valueProcessingBlockedUntilTicks = 0L;
        }
        private static ModbusValueCommands CreateWriteRequest(WriteModbusValueCommand command, int responseTimeout)
        {
            if (command == null) return (null);
            ModbusFunctionCode functionCode = (ModbusFunctionCode)command.ModbusValue.ValueConfig.WriteFunction;
            if (functionCode == ModbusFunctionCode.None) return (null);
            ModbusValueCommands request = new ModbusValueCommands(command.ModbusValue, functionCode);
            AddCommands(request, command.RegisterValues, responseTimeout);
            // Null means there is nothing to send, either because no write function is configured
            // or because no commands resulted.
            return (request.ModbusCommands.Count > 0 ? request : null);
        }
        private static ModbusValueCommands CreateReadRequest(IModbusValue modbusValue, int responseTimeout)
        {
            if (modbusValue == null) return (null);
            if (modbusValue is IInternalModbusValue value) value.RefreshNextReadValueTimeTicks();
            ModbusFunctionCode functionCode = (ModbusFunctionCode)modbusValue.ValueConfig.ReadFunction;
            if (functionCode == ModbusFunctionCode.None) return (null);
            ModbusValueCommands request = new ModbusValueCommands((IInternalModbusValue)modbusValue, functionCode);
            // Sorted and deduplicated, so several byte mappings on one register produce one
            // address and AddCommands sees ascending order.
            SortedDictionary<ushort, ModbusRegisterValue> addresses = new SortedDictionary<ushort, ModbusRegisterValue>();
            foreach (IByteAddressMapping mapping in modbusValue.ValueConfig.ByteAddressMappings)
            {
                if (!addresses.TryGetValue(mapping.Address, out ModbusRegisterValue address)) { address = new ModbusRegisterValue(mapping.Address); addresses.Add(address.Address, address); }
            }
            AddCommands(request, addresses, responseTimeout);
            return (request.ModbusCommands.Count > 0 ? request : null);
        }
        /// <summary>
        /// Function codes that accept a range merge consecutive addresses into one command. For
        /// example, 10, 11 and 12 become one command starting at 10 with three entries. All other
        /// codes get one command per address.
        /// </summary>
        private static void AddCommands(ModbusValueCommands request, SortedDictionary<ushort, ModbusRegisterValue> addresses, int responseTimeout)
        {
            ushort expectedAddress = 0;
            ushort startAddress = 0;
            bool startNewGroup = true;
            List<ushort> group = null;
            bool singleCommandPerAddress = true;
            switch (request.functionCode)
            {
                case ModbusFunctionCode.ReadCoils:
                case ModbusFunctionCode.ReadDiscreteInputs:
                case ModbusFunctionCode.ReadHoldingRegisters:
                case ModbusFunctionCode.WriteMultipleCoils:
                case ModbusFunctionCode.WriteMultipleRegisters:
                case ModbusFunctionCode.WriteReadMultipleRegisters:
                    singleCommandPerAddress = false;
                    break;
            }
            foreach (KeyValuePair<ushort, ModbusRegisterValue> entry in addresses)
            {
                if (startNewGroup) { startAddress = entry.Value.Address; expectedAddress = startAddress; startNewGroup = false; group = new List<ushort>(); }
                else
                {
                    expectedAddress++;
                    if (expectedAddress != entry.Value.Address)
                    {
                        // The address breaks the sequence: the group so far becomes one command
                        // and this address starts the next group.
                        request.AddCommand(ModbusCommandFactory.CreateCommand(request, startAddress, group, responseTimeout));
                        startAddress = entry.Value.Address; expectedAddress = startAddress; group = new List<ushort>();
                    }
                }
                group.Add(entry.Value.Value);
                // A group is flushed when ranges are not allowed, or at the last key so the final
                // group is never lost.
                if (singleCommandPerAddress || entry.Key == addresses.Last().Key)
                {
                    request.AddCommand(ModbusCommandFactory.CreateCommand(request, startAddress, group, responseTimeout));
                    startNewGroup = true;
                }
            }
        }
    }
}
