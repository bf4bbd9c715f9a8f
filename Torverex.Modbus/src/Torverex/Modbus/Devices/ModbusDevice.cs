/*
 * Runs one Modbus device through a request and response cycle that a caller's process thread
 * drives. Writes queued by EnqueueModbusValueSetCommand and reads chosen from the device's values
 * become a command sequence in SelectNextCommand. ExecuteCurrentCommand steps that sequence until
 * it finishes. Incoming frames go through the subclass's ReceiveDataAndPrepareToPdu and then
 * OnReceivePduData, which turns them into responses on ResponseCommands and raises
 * AwakeProcessThread. The subclass supplies the transport framing through SendPduData and
 * ReceiveDataAndPrepareToPdu, while the static builders split a value's words into address runs,
 * one request per run.
 */
using Torverex.Base.Collections;
using Torverex.Modbus.Commands;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices.Values;
using Torverex.Modbus.Modbus;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Torverex.Modbus.Devices
{
    internal abstract class ModbusDevice : IInternalModbusDevice
    {
        private readonly ModbusValues _modbusValues;
        /// <summary>
        /// Pending writes, bounded to 100 entries. SelectNextCommand drains it ahead of any read,
        /// and ScheduleCleanup empties it.
        /// </summary>
        private readonly LimitedConcurrentQueue<WriteModbusValueCommand> _writeCommands;
        private readonly int _responseTimeoutInMilliseconds;
        /// <summary>
        /// The sequence being executed, or null when idle. SelectNextCommand replaces it,
        /// ExecuteCurrentCommand clears it on Finished, and OnReceivePduData reads its current
        /// command to decode replies.
        /// </summary>
        private ModbusRequestCommandSequence _currentCommandSequence;
        private bool _isDisposed;
        private bool _isActive;
        private string _name;

        /// <summary>
        /// Makes ReUpdateAllValues swallow its first call while active, which is normally the one
        /// made by the first switch of IsActive to true.
        /// </summary>
        private bool _firstReUpdateAllValues = true;
        private bool _canDoValueProcessing;
        /// <summary>
        /// UTC tick deadline before which processing stays blocked even when enabled; 0 means no
        /// deadline is pending.
        /// </summary>
        private long _canDoValueProcessingNotBeforeTimeTicks;



        protected ModbusDevice(Guid id
            , IDeviceConfig deviceConfig
            , ModbusProtocolType protocolType
            , string name)
        {
            Id = id;
            DeviceConfigId = deviceConfig.Id;
            ProtocolType = protocolType;
            _name = name;

            _canDoValueProcessing = false;
            _canDoValueProcessingNotBeforeTimeTicks = 0;

            _responseTimeoutInMilliseconds = deviceConfig.ResponseTimeoutInMilliseconds;
            _modbusValues = new ModbusValues(this, deviceConfig.ValueConfigs);
            // Value setup is finished here, before the response and write queues exist, so it must
            // not depend on them.
            _modbusValues.InitializeAllRefreshReadValuesOnValueChanged();
            ResponseCommands = new LimitedConcurrentQueue<ModbusResponse>(10);
            _writeCommands = new LimitedConcurrentQueue<WriteModbusValueCommand>(100);
        }

        public void Dispose()
        {
            // A second Dispose passes false, so the shutdown inside Dispose(bool) runs only once.
            Dispose(!_isDisposed);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _isDisposed = true;
                // Clearing IsActive makes ReceiveDataFrameFromDevice, SendPduFrameToBus and
                // InternalSendDataFrameToDevice ignore any further traffic.
                IsActive = false;

                ModbusValues.Dispose();
            }
        }
        #region Public properties
        /// <summary>
        /// Decoded replies for the current sequence, bounded to 10 entries and cleared when a
        /// sequence finishes.
        /// </summary>
        public LimitedConcurrentQueue<ModbusResponse> ResponseCommands { get; }
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        public IModbusValues ModbusValues => _modbusValues;

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                {
                    return;
                }

                _isActive = value;
                // Only the false to true transition requests a full re-read and re-write;
                // deactivating changes nothing else here.
                if (_isActive)
                {
                    ReUpdateAllValues(true, true);
                }
            }
        }
        public Guid Id { get; }
        public Guid DeviceConfigId { get; }
        public ModbusProtocolType ProtocolType { get; }
        #endregion Public properties

        #region Public and internal events
        internal event EventHandler AwakeProcessThread;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<IModbusValueChangedEventArgs> ModbusValueChanged;
        public event EventHandler<IModbusValueResponseStateChangedEventArgs> ModbusValueResponseStateChanged;
        public event EventHandler<DataFameEventArgs> SendDataFrameToDevice;
        #endregion Public and internal events


        /// <summary>
        /// Returns false while the enable flag is off or its deadline is still in the future. The
        /// first call after the deadline resets it to 0, so later calls skip the clock check.
        /// </summary>
        public bool CanDoValueProcessing()
        {
            if (_canDoValueProcessing && _canDoValueProcessingNotBeforeTimeTicks > 0)
            {
                if (_canDoValueProcessingNotBeforeTimeTicks > DateTime.UtcNow.Ticks)
                { return false; }
                _canDoValueProcessingNotBeforeTimeTicks = 0;
            }
            return _canDoValueProcessing;
        }

        public void InvokeModbusValueChangedEvent(IModbusValue modbusValue)
        {
            if (modbusValue == null) { return; }

            ModbusValueChanged?.Invoke(this, new ModbusValueChangedEventArgs(modbusValue));
        }

        public void InvokeModbusValueResponseStateChangedEvent(IModbusValue modbusValue, ReadWriteType readWriteType, ModbusValueResponseState responseState)
        {
            if (modbusValue == null) { return; }

            ModbusValueResponseStateChanged?.Invoke(this, new ModbusValueResponseStateChangedEventArgs(modbusValue, readWriteType, responseState));
        }

        void IModbusDevice.SetCanDoValueProcessing(bool canDoProcessing, long waitTimeBeforeActivateInMs)
        {
            // DateTime ticks are 100 ns each, so there are 10,000 per millisecond; a 500 ms wait
            // puts the deadline 5,000,000 ticks after now.
            var waitTimeInTicksPerMillisecond = 10000;

            _canDoValueProcessing = canDoProcessing;
            // Disabling stores 0, so no stale deadline remains for a later enable. Even a 0 ms
            // wait stores the current tick count, which passes on the next check.
            _canDoValueProcessingNotBeforeTimeTicks = _canDoValueProcessing ? DateTime.UtcNow.Ticks + (waitTimeBeforeActivateInMs * waitTimeInTicksPerMillisecond) : 0;
        }

        /// <summary>
        /// Ignored while inactive, and the first call made while active only clears
        /// _firstReUpdateAllValues. So the first activation does not re-update values, but later
        /// reactivations do.
        /// </summary>
        public void ReUpdateAllValues(bool readValues, bool writeValues)
        {
            if (IsActive == false)
            { return; }

            if (_firstReUpdateAllValues)
            {
                _firstReUpdateAllValues = false;
                return;
            }

            _modbusValues.ReUpdateAllValues(readValues, writeValues);
        }

        /// <summary>
        /// Drops queued writes and the running sequence. ResponseCommands is left as it is.
        /// </summary>
        public void ScheduleCleanup()
        {
            _writeCommands.Clear();
            _currentCommandSequence = null;
        }

        public void ReceiveDataFrameFromDevice(byte[] data)
        {
            if (IsActive)
            { ReceiveDataAndPrepareToPdu(data); }
        }
        /// <summary>
        /// The queue is filled first and the thread woken second, so the woken thread can already
        /// see the command.
        /// </summary>
        public void EnqueueModbusValueSetCommand(WriteModbusValueCommand command)
        {
            _writeCommands.Enqueue(command);
            AwakeProcessThread?.Invoke(this, EventArgs.Empty);
        }

        public void SendPduFrameToBus(byte[] pduData)
        {
            if (IsActive)
            { SendPduData(pduData); }
        }

        public bool GetOldestReadValueTimeTicks(out long timeTicks)
        {
            return _modbusValues.GetOldestReadValueTimeTicks(out timeTicks);
        }

        public bool GetOldestWriteValueTimeTicks(out long timeTicks)
        {
            // Peek leaves the command queued. The front entry is taken as the oldest because
            // commands are queued in arrival order.
            if (_writeCommands.TryPeek(out WriteModbusValueCommand oldestWriteCommand))
            {
                timeTicks = oldestWriteCommand.CreatedAtTimeTicks;
                return true;
            }
            // On an empty queue the result is false with long.MaxValue, which is larger than any
            // real tick count.
            timeTicks = long.MaxValue;
            return false;
        }

        /// <summary>
        /// Writes take priority: one dequeued write is tried first. If it yields no sequence (no
        /// write function, or no requests), that write is lost and a due read is tried instead.
        /// Returns false when processing is blocked or nothing is pending.
        /// </summary>
        public bool SelectNextCommand()
        {
            _currentCommandSequence = null;
            if (CanDoValueProcessing() == false)
            { return false; }

            if (_writeCommands.TryDequeue(out WriteModbusValueCommand writeCommand))
            {
                _currentCommandSequence = CreateModbusWriteCommandSequence(writeCommand, _responseTimeoutInMilliseconds);
            }

            if (_currentCommandSequence != null)
            {
                return true;
            }

            var modbusValue = _modbusValues.GetNextReadableUpdateItem();
            if (modbusValue != null)
            {
                _currentCommandSequence = CreateModbusReadCommandSequence(modbusValue, _responseTimeoutInMilliseconds);
            }
            return _currentCommandSequence != null;
        }

        /// <summary>
        /// Returns true while work remains, including when no sequence is selected, and false once
        /// a sequence finishes. sleepTime tells the caller how many milliseconds to wait before
        /// calling again.
        /// </summary>
        public bool ExecuteCurrentCommand(out int sleepTime)
        {
            sleepTime = 0;

            if (_currentCommandSequence != null)
            {
                switch (_currentCommandSequence.Execute(this))
                {
                    case ModbusRequestCommandSequence.ExecuteResult.ExecuteNext:
                        sleepTime = 0;
                        break;
                    case ModbusRequestCommandSequence.ExecuteResult.SleepAndExecuteNext:
                        sleepTime = 100;
                        break;
                    case ModbusRequestCommandSequence.ExecuteResult.Finished:
                        // The value is rescheduled again here, after completion, on top of the
                        // reschedule done when the read sequence was built.
                        _currentCommandSequence?.ModbusValue.RefreshNextReadValueTimeTicks();
                        _currentCommandSequence = null;
                        // Responses are cleared so replies left from this sequence are not matched
                        // against the next one.
                        ResponseCommands.Clear();
                        return false;
                    default:
                        break;
                }
            }
            return true;
        }

        protected void InternalSendDataFrameToDevice(byte[] data)
        {
            // Frames are dropped while inactive or when empty, so subscribers of
            // SendDataFrameToDevice never see a null or zero-length frame.
            if ((IsActive == false) ||
                (data == null) ||
                (data.Length == 0))
            {
                return;
            }

            var sb = new StringBuilder(1000);
            sb.Append("TX: ");
            foreach (var d in data)
            {
                sb.Append(d.ToString("X2"));
                sb.Append(" ");
            }

            sb.Append(" Length:");
            sb.Append(data.Length);
            var dateTimeString = " " + DateTime.UtcNow.ToString("hh:mm:ss.fff");
            sb.Append(dateTimeString);

            SendDataFrameToDevice?.Invoke(this, new DataFameEventArgs(data));
        }

        protected abstract void SendPduData(byte[] pduData);
        protected abstract void ReceiveDataAndPrepareToPdu(byte[] data);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void OnSendPduData(byte[] data)
        {
            SendPduData(data);
        }

        internal void OnReceivePduData(byte[] pduData)
        {
            // Assumes a non-null array; an empty PDU is ignored.
            if (pduData.Length == 0)
            { return; }

            var sb = new StringBuilder(1000);
            sb.Append("RX: ");
            foreach (var d in pduData)
            {
                sb.Append(d.ToString("X2"));
                sb.Append(" ");
            }

            sb.Append(" Length:");
            sb.Append(pduData.Length);
            var dateTimeString = " " + DateTime.UtcNow.ToString("hh:mm:ss.fff");
            sb.Append(dateTimeString);

            var command = _currentCommandSequence?.GetCurrentModbusCommand();
            // A reply that arrives with no active sequence has no function code to decode against,
            // so it is discarded.
            if (command == null)
            { return; }

            // The factory uses the function code of the request being executed. A null result
            // means the bytes were not accepted as a response and nothing is queued or signalled.
            var response = ModbusResponseFactory.CreateModbusResponseCommand(command.FunctionCode, pduData);
            if (response != null)
            {
                ResponseCommands.Enqueue(response);
                AwakeProcessThread?.Invoke(this, EventArgs.Empty);
                return;
            }
        }

        #region Static methods to create ModbusFunctionCode commands

        private static ModbusRequestCommandSequence CreateModbusWriteCommandSequence(WriteModbusValueCommand writeCommand, int deviceResponseTimeoutInMilliseconds)
        {
            if (writeCommand == null)
            { return null; }

            // The configured write function is cast through its byte value, so its numbers must
            // match ModbusFunctionCode; None means the value cannot be written.
            var functionCode = (ModbusFunctionCode)((byte)writeCommand.ModbusValue.ValueConfig.WriteFunction);
            if (functionCode == ModbusFunctionCode.None)
            {
                return null;
            }

            var commandSequence = new ModbusRequestCommandSequence(writeCommand.ModbusValue, functionCode);
            UpdateModbusCommandSequence(commandSequence, writeCommand.WordValues, deviceResponseTimeoutInMilliseconds);

            // A sequence with no requests is reported as null, so SelectNextCommand treats it as
            // nothing to do.
            return commandSequence.ModbusCommands.Count > 0 ? commandSequence : null;
        }

        private static ModbusRequestCommandSequence CreateModbusReadCommandSequence(IModbusValue modbusValue, int deviceResponseTimeoutInMilliseconds)
        {
            if (modbusValue == null)
            { return null; }

            // The next read time is refreshed before the read function is checked, so a value with
            // no read function is still rescheduled rather than picked again straight away.
            if (modbusValue is IInternalModbusValue internalModbusValue)
            {
                internalModbusValue.RefreshNextReadValueTimeTicks();
            }

            var functionCode = (ModbusFunctionCode)((byte)modbusValue.ValueConfig.ReadFunction);
            if (functionCode == ModbusFunctionCode.None)
            {
                return null;
            }

            var commandSequence = new ModbusRequestCommandSequence((IInternalModbusValue)modbusValue, functionCode);
            // The words are keyed and sorted by address. Several byte mappings on one address, for
            // example a high and a low byte at address 5, collapse into a single word at 5.
            var wordValues = new SortedDictionary<ushort, ModbusWordValue>();
            foreach (var byteAdressMapping in modbusValue.ValueConfig.ByteAddressMappings)
            {
                if (!wordValues.TryGetValue(byteAdressMapping.Address, out ModbusWordValue modbusWord))
                {
                    modbusWord = new ModbusWordValue(byteAdressMapping.Address);
                    wordValues.Add(modbusWord.Address, modbusWord);
                }
            }

            UpdateModbusCommandSequence(commandSequence, wordValues, deviceResponseTimeoutInMilliseconds);

            return commandSequence.ModbusCommands.Count > 0 ? commandSequence : null;
        }

        /// <summary>
        /// Walks the sorted words and groups consecutive addresses into runs, adding one request
        /// per run to the sequence. For a contiguous-array function with words at 10, 11, 12 and
        /// 20, the jump at 20 sends a request starting at 10 with three words, and 20, being last,
        /// sends one word.
        /// </summary>
        private static void UpdateModbusCommandSequence(ModbusRequestCommandSequence commandSequence, SortedDictionary<ushort, ModbusWordValue> wordValues, int deviceResponseTimeoutInMilliseconds)
        {
            var isStartAddress = true;

            ushort startAddress = 0;
            ushort currentAddress = 0;

            List<ushort> newWordValues = null;

            // Only these function codes carry an array of consecutive addresses. Any other code
            // sends each word as its own request.
            var isContiguousArray = false;
            switch (commandSequence.FunctionCode)
            {
                case ModbusFunctionCode.ReadCoilStatus:
                case ModbusFunctionCode.ReadInputStatus:
                case ModbusFunctionCode.ReadHoldingRegisters:
                case ModbusFunctionCode.ForceMultipleCoils:
                case ModbusFunctionCode.PresetMultipleRegisters:
                case ModbusFunctionCode.WriteReadMultipleRegisters:
                    isContiguousArray = true;
                    break;
            }

            foreach (var kvp in wordValues)
            {
                var modbusWord = kvp.Value;

                if (isStartAddress)
                {
                    currentAddress = modbusWord.Address;
                    startAddress = currentAddress;
                    isStartAddress = false;
                    // A fresh list per run matters, because the previous list was already handed
                    // to the request factory.
                    newWordValues = new List<ushort>();
                }
                else
                {
                    // Expected address if the run continues; on a jump the previous run is sent
                    // and this word starts a new one.
                    currentAddress++;
                    if (currentAddress != modbusWord.Address)
                    {
                        commandSequence.AddModbusCommand(
                            ModbusRequestFactory.CreateModbusRequestCommand(commandSequence, startAddress, newWordValues, deviceResponseTimeoutInMilliseconds));
                        currentAddress = modbusWord.Address;
                        startAddress = currentAddress;
                        newWordValues = new List<ushort>();
                    }
                }
                newWordValues.Add(modbusWord.WordValue);

                // The run ends and a request is built for a non-contiguous function or the last
                // word; an address jump was already sent above.
                if (isContiguousArray == false ||
                   kvp.Key == wordValues.Last().Key)
                {
                    commandSequence.AddModbusCommand(
                        ModbusRequestFactory.CreateModbusRequestCommand(commandSequence, startAddress, newWordValues, deviceResponseTimeoutInMilliseconds));
                    // After the last word or a single-word request, the next word, if any, starts
                    // a new run.
                    isStartAddress = true;
                }
            }
        }
        #endregion Static methods to create ModbusFunctionCode commands
    }
}
