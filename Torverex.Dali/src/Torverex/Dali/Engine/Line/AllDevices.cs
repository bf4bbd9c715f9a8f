using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Utils;
using Torverex.Dali.Engine.Commands;
using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// The devices of one line engine. In normal mode these are the devices found on the line; in
    /// wiring matrix (simulator) mode they are the simulated devices that answer the frames.
    /// </summary>
    internal sealed class AllDevices : IDaliTransactionObserver, IDisposable
    {
        #region Fields

        private readonly DaliLineEngine _lineEngine;
        private readonly object _syncRoot = new object();

        #endregion

        #region Constructors

        public AllDevices(DaliLineEngine lineEngine)
        {
            _lineEngine = lineEngine ?? throw new ArgumentNullException(nameof(lineEngine));
            DeviceList = new List<DaliDevice>();
        }

        #endregion

        #region Properties

        public List<DaliDevice> DeviceList { get; }

        /// <summary>
        /// Backward frame that the simulated devices answered to the last forward frame; null when
        /// none answered.
        /// </summary>
        internal DaliCommandFrame SendResponseFrame { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds a device, or replaces the device of the same protocol and short address. On a
        /// simulated line (wiring matrix mode) devices may share a short address, as on a real bus.
        /// </summary>
        public void AddDevice(DaliDevice device)
        {
            if (device == null) return;

            DaliDevicesEventArgs.DevicesEventType eventType;
            lock (_syncRoot)
            {
                var existing = device.HasShortAddress && !_lineEngine.IsWiringMatrixMode ? GetDeviceFromList(device.ProtocolType, device.ShortAddress) : null;
                if (existing != null)
                {
                    DeviceList.Remove(existing);
                    eventType = DaliDevicesEventArgs.DevicesEventType.Found;
                }
                else
                {
                    eventType = DaliDevicesEventArgs.DevicesEventType.Add;
                }

                DeviceList.Add(device);
            }

            FireDevicesChanged(eventType, device);
        }

        public void RemoveDevice(DaliDevice device)
        {
            bool removed;
            lock (_syncRoot)
            {
                removed = DeviceList.Remove(device);
            }

            if (removed) FireDevicesChanged(DaliDevicesEventArgs.DevicesEventType.Remove, device);
        }

        /// <summary>
        /// A copy of the device list, safe to read on another thread than the engine's.
        /// </summary>
        public List<DaliDevice> GetDevices()
        {
            lock (_syncRoot)
            {
                return DeviceList.ToList();
            }
        }

        public DaliDevice GetDeviceFromList(DaliProtocolType protocolType, byte shortAddress)
        {
            lock (_syncRoot)
            {
                return DeviceList.FirstOrDefault(d => d != null && d.ProtocolType == protocolType && d.HasShortAddress && d.ShortAddress == shortAddress);
            }
        }

        public DaliDevice GetDeviceByShortAddress(DaliProtocolType protocolType, byte shortAddress)
        {
            return GetDeviceFromList(protocolType, shortAddress);
        }

        public bool IsAnyScanPending()
        {
            lock (_syncRoot)
            {
                return DeviceList.Any(d => d != null && d.IsScanPending);
            }
        }

        public void RequestScan(DaliProtocolType protocolType, byte shortAddress)
        {
            var device = GetDeviceFromList(protocolType, shortAddress);
            if (device != null)
            {
                device.IsScanPending = true;
                return;
            }

            // A device that is not known yet is picked up by the next scan of the line.
            var placeholder = new DaliDevice(protocolType, shortAddress, 0, _lineEngine.Id, DaliDeviceState.Offline, false, false, DaliDeviceType.Undefined)
            {
                IsScanPending = true
            };
            AddDevice(placeholder);
        }

        public void ChangeDeviceIdentificationState(DaliProtocolType protocolType, byte shortAddress, bool isIdentifying)
        {
            var device = GetDeviceFromList(protocolType, shortAddress);
            if (device != null) device.IsDeviceIdentificationEnabled = isIdentifying;
        }

        /// <summary>
        /// Periodic work of the engine thread: devices in identification blink.
        /// </summary>
        public void Run()
        {
            if (_lineEngine.IsWiringMatrixMode) return;

            List<DaliDevice> identifying;
            lock (_syncRoot)
            {
                identifying = DeviceList.Where(d => d != null && d.IsDeviceIdentificationEnabled && d.HasShortAddress).ToList();
            }

            if (identifying.Count == 0) return;

            bool on = (HighResolutionCounter.Microseconds / 1000 / (DaliDevice.IdentificationBlinkPeriodMs / 2)) % 2 == 0;
            foreach (var device in identifying)
            {
                if (device.ActualLevel.Value > 0 == on) continue;

                _lineEngine.SetDeviceLight(on, device.ShortAddress);
                device.ActualLevel.Value = on ? device.MaxLevel.Value : (byte)0;
            }
        }

        /// <summary>
        /// Raises a devices event for every device (the main thread's view is refreshed).
        /// </summary>
        public void UpdateDevices4MainThread(bool includeOffline)
        {
            List<DaliDevice> devices;
            lock (_syncRoot)
            {
                devices = DeviceList.Where(d => d != null && (includeOffline || d.OperationCurrentState == DaliDeviceState.Online)).ToList();
            }

            foreach (var device in devices)
            {
                FireDevicesChanged(DaliDevicesEventArgs.DevicesEventType.Found, device);
            }
        }

        /// <summary>
        /// Wiring matrix mode: every simulated device reads the forward frame; the answers make the
        /// backward frame (different answers at once collide).
        /// </summary>
        public void InterpretForwardFrame(IDaliCommandFrame frame)
        {
            SendResponseFrame = null;
            var answers = new List<byte>();
            List<DaliDevice> devices;
            lock (_syncRoot)
            {
                devices = DeviceList.ToList();
            }

            foreach (var device in devices)
            {
                if (device != null && device.InterpretForwardFrame(frame.Data, frame.BitCount, out byte answer))
                    answers.Add(answer);
            }

            if (answers.Count == 0) return;

            var state = answers.Distinct().Count() > 1 ? BusReflectionState.Collision : BusReflectionState.None;
            SendResponseFrame = new DaliCommandFrame(answers[0], 0, 0, 8, HighResolutionCounter.Microseconds, false, CommandPriority.Priority1,
                state, DaliCommandFrame.GetTickCount(), frame.LineNo, SignalDirection.ToController);
        }

        /// <summary>
        /// A 24-bit frame from an input device: an event frame is raised as the input signal of the
        /// configured instance of that type (its id and number as the show assigned them), else of
        /// the device found on the line.
        /// </summary>
        public void OnInputEventFrame(IDaliCommandFrame frame)
        {
            byte addressByte = frame.Data[2];

            // An event message of an IEC 62386-103 input device: 0AAAAAA0 (short address, bit 0 clear
            // unlike a command), then 0TTTTTEE EEEEEEEE (instance type, 10 bits of event information).
            if ((addressByte & 0x81) != 0 || (frame.Data[1] & 0x80) != 0) return;

            byte shortAddress = (byte)((addressByte >> 1) & 0x3F);
            var device = GetDeviceFromList(DaliProtocolType.DaliInput, shortAddress);
            ushort eventInfo = (ushort)(((frame.Data[1] & 0x03) << 8) | frame.Data[0]);
            byte instanceType = (byte)((frame.Data[1] >> 2) & 0x1F);
            var configuration = _lineEngine.Configs.GetLocalLineDeviceConfiguration(DaliProtocolType.DaliInput, shortAddress) as MtpLocalLineDeviceConfiguration;
            var instance = configuration == null ? default : configuration.InputRegister.Instances.FirstOrDefault(i => (byte)i.Value.Item1 == instanceType);
            if (device == null && instance.Value == null) return;

            _lineEngine.TriggerDeviceInputSignalEvent(new DaliStdInputSignalEventArgs(_lineEngine.Id, instance.Value?.Item2 ?? device.DeviceId, shortAddress,
                instance.Value == null ? (byte)255 : instance.Key, instanceType, eventInfo, eventInfo, 0, 0x3FF, 10));
        }

        /// <summary>
        /// A transaction is done: its device values are read back when it changed them.
        /// </summary>
        public void OnTransactionFinished(DaliTransaction transaction)
        {
            var update = transaction?.StateUpdate;
            if (update == null || _lineEngine.IsWiringMatrixMode) return;

            List<DaliDevice> devices;
            lock (_syncRoot)
            {
                devices = DeviceList.Where(d => d != null && d.MatchesAddress(update.ProtocolType, update.AddressType, update.Address)).ToList();
            }

            foreach (var device in devices)
            {
                var readBack = new DaliTransaction(this, _lineEngine.NextSequenceTransactionId, device);
                switch (update.Type)
                {
                    case DeviceStateUpdate.UpdateType.MaxLevel:
                        readBack.AddCommand(new Std1QueryMaxLevel(DaliAddressType.Single, device.ShortAddress));
                        break;
                    case DeviceStateUpdate.UpdateType.MinLevel:
                        readBack.AddCommand(new Std1QueryMinLevel(DaliAddressType.Single, device.ShortAddress));
                        break;
                    case DeviceStateUpdate.UpdateType.Color:
                        // QUERY COLOUR VALUE with DTR0 = 2 (colour temperature Tc): MSB in the answer,
                        // LSB in DTR0.
                        readBack.AddCommand(new Std1Dtr0(2));
                        readBack.AddCommand(new Std1EnableDeviceType(8));
                        readBack.AddCommand(new Std1Type8QueryColorValueByDtr0(DaliAddressType.Single, device.ShortAddress));
                        readBack.AddCommand(new Std1QueryContentDtr0(DaliAddressType.Single, device.ShortAddress));
                        readBack.AddCommand(new Std1QueryActualLevel(DaliAddressType.Single, device.ShortAddress));
                        break;
                    case DeviceStateUpdate.UpdateType.ColorRgb:
                        // QUERY COLOUR VALUE with DTR0 = 9..12 (red, green, blue, white dimlevel):
                        // the level in the answer.
                        for (byte selector = 9; selector <= 12; selector++)
                        {
                            readBack.AddCommand(new Std1Dtr0(selector));
                            readBack.AddCommand(new Std1EnableDeviceType(8));
                            readBack.AddCommand(new Std1Type8QueryColorValueByDtr0(DaliAddressType.Single, device.ShortAddress));
                        }

                        readBack.AddCommand(new Std1QueryActualLevel(DaliAddressType.Single, device.ShortAddress));
                        break;
                    case DeviceStateUpdate.UpdateType.ActualLevelChanging:
                        readBack.AddCommand(new DelayCommand(DaliProtocolType.DaliStandard, 200));
                        readBack.AddCommand(new Std1QueryActualLevel(DaliAddressType.Single, device.ShortAddress));
                        break;
                    default:
                        readBack.AddCommand(new Std1QueryActualLevel(DaliAddressType.Single, device.ShortAddress));
                        break;
                }

                _lineEngine.EnqueueTransaction(readBack);
            }
        }

        void IDaliTransactionObserver.OnTransactionFinished(DaliTransaction transaction)
        {
            var device = transaction.Device;
            if (device == null) return;

            byte colourValueSelector = 2;
            for (int i = 0; i < transaction.Commands.Count; i++)
            {
                if (transaction.Commands[i] is Std1Dtr0 dtr0) colourValueSelector = dtr0.StdOpCode;

                if (!transaction.TryGetAnswer(i, out byte answer)) continue;

                switch (transaction.Commands[i])
                {
                    case Std1Type8QueryColorValueByDtr0 _ when colourValueSelector >= 9 && colourValueSelector <= 12:
                        if (answer != 0xFF)
                            device.RgbwLevels[colourValueSelector - 9] = answer;
                        break;
                    case Std1Type8QueryColorValueByDtr0 _:
                        if (answer != 0xFF && transaction.TryGetAnswer(i + 1, out byte lsb))
                            device.ColourTemperatureMirek = (ushort)((answer << 8) | lsb);
                        break;
                    case Std1QueryActualLevel _:
                        SetDeviceValue(device, device.ActualLevel, answer);
                        break;
                    case Std1QueryMaxLevel _:
                        SetDeviceValue(device, device.MaxLevel, answer);
                        break;
                    case Std1QueryMinLevel _:
                        SetDeviceValue(device, device.MinLevel, answer);
                        break;
                }
            }
        }

        /// <summary>
        /// Stores a value read from the device and tells the engine's listeners when it changed.
        /// </summary>
        public void SetDeviceValue(DaliDevice device, ByteTypedDaliInstanceProperty property, byte value)
        {
            bool changed = property.Value != value;
            property.SetValueAndSource(value, DaliInstanceProperty.DaliInstancePropertyValueSource.SourcedFromDevice);
            if (!changed) return;

            _lineEngine.TriggerDevicePropertyChangedEvent(new DaliDevicePropertyEventArgs(
                DaliDevicePropertyEventArgs.PropertyEventType.ValueModified, _lineEngine.Id, _lineEngine.LineNo, device.DeviceId,
                device.ProtocolType, device.ShortAddress, 255, property.FullName, property.FullName,
                DaliDevicePropertyEventArgs.PropertyValueType.Byte, value, true));
        }

        public void FireDevicesChanged(DaliDevicesEventArgs.DevicesEventType eventType, DaliDevice device)
        {
            _lineEngine.TriggerDevicesChangedEvent(new DaliDevicesEventArgs(eventType, _lineEngine.Id, device.DeviceId, _lineEngine.LineNo,
                device.ProtocolType, device.ShortAddress, device.DeviceType, device.IsCollisionDetected));
        }

        public void Dispose()
        {
            lock (_syncRoot)
            {
                foreach (var device in DeviceList)
                {
                    device?.Dispose();
                }

                DeviceList.Clear();
            }
        }

        #endregion
    }
}
