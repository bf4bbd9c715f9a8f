/*
 * Connects one DALI line engine to the devices manager and the rest of the system. It keeps a
 * lock-guarded map of live devices, keyed by protocol, short address and instance number, and
 * turns engine events into live-device updates, public events, log entries and sensor samples.
 * Device list events come in through OnChangeDevices, which adds, removes or updates map entries
 * and mirrors each change in the devices manager. Property events are routed by protocol to the
 * SYROVIO input, DALI-2 input or ballast handler. In the other direction, system device attributes
 * become key/value lists handed to the engine with AssignDeviceConfig, and scan or addressing
 * requests become engine task modes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Dali;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Topology;
using Torverex.Devices.DataCollection;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Description;

namespace SympholightCore.DaliSL
{
    public partial class ExternalDaliLine : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances. Found, lost, status and mismatch messages of every line are
        /// written to this DALI logger, and device log lines are built with
        /// CreateCommonDeviceLogString.
        /// </summary>
        private static readonly log4net.ILog _logBook = log4net.LogManager.GetLogger("Log", "DALI");

        /// <summary>
        /// Stored as a live device's status text when the status or status-error property arrives
        /// as a ValueError event, in place of a text decoded from the status bits.
        /// </summary>
        private static readonly string _communicationErrorText = "Communication Error";

        /// <summary>
        /// Used when configuration pairs are built, to update a virtual device's colour type, and
        /// by the ballast handler to mark a virtual device's values as initialized.
        /// </summary>
        private readonly DaliManager _daliManager;

        private readonly IDevicesManager _deviceManager;

        private readonly ILiveDaliDeviceFactory _daliLiveDeviceFactory;

        /// <summary>
        /// Callback from the owner, invoked in AddLiveDevice once for each whole device (instance
        /// 255) put into the live map. Input instances never call it. It may be null, because the
        /// call goes through ?.Invoke.
        /// </summary>
        private readonly Action _decWaitingForMassInitializingDeviceCounter;

        /// <summary>
        /// Receives sensor samples on channel 0: lux and PIR counts from SYROVIO inputs, and
        /// electric power and luminance percent from ballasts. Each sample is sent only for events
        /// with a device id.
        /// </summary>
        private readonly IDataCollector _dataCollector;

        /// <summary>
        /// Gives the timestamp for each sample pushed to the data collector, read at the moment the
        /// property event is handled.
        /// </summary>
        private readonly IDateTimeProvider _dateTimeProvider;

        private bool _isDisposed;

        private string _displayName;

        /// <summary>
        /// Running count of PIR motion events over every SYROVIO motion detector on this line. Each
        /// event adds one, and the new total is pushed as the sample value, so the collector
        /// receives a rising counter rather than a per-event flag.
        /// </summary>
        private int _symplTracePirCounter;

        /// <summary>
        /// Cached copy of the engine's input type, read once in the constructor. Changes are
        /// written back to the engine through the LineInputType setter.
        /// </summary>
        private DaliLineInputType _lineInputType;

        /// <summary>
        /// Cached copy of the engine flag. It is refreshed only when the engine raises
        /// PropertyChanged for HasInvalidInputDevices.
        /// </summary>
        private bool _hasInvalidInputDevices;

        /// <summary>
        /// Guards _liveDeviceDict. Every read and write of the map in this class takes this lock,
        /// and the devices manager is called only after the lock has been released.
        /// </summary>
        private readonly object _deviceAccess = new object();

        /// <summary>
        /// Live devices of this line, keyed by DaliDevicesEventArgs.ToDeviceAddressKey(protocol,
        /// short address, instance). Instance 255 stands for the whole device. DALI-2 input
        /// instances carry their own numbers and point to the 255 entry as ParentLiveDevice.
        /// RemoveLiveDevice clears instances 0 to 31 when such a parent goes.
        /// </summary>
        private readonly Dictionary<uint, ILiveDaliDevice> _liveDeviceDict = new Dictionary<uint, ILiveDaliDevice>();

        /// <summary>
        /// Immutable snapshot of the line phase and, for phases that report it, a progress value
        /// with its range. Phases without progress are built by the one-argument constructor, which
        /// sets all three numbers to 0.
        /// </summary>
        public class DaliLineStateProgress
        {
            public DaliLineStateProgress(LineState state, double progress, double minimum, double maximum)
            {
                State = state;
                Progress = progress;
                Minimum = minimum;
                Maximum = maximum;
            }

            public DaliLineStateProgress(LineState state) : this(state, 0, 0, 0)
            {
            }

            /// <summary>
            /// Copies all four values from source, which must not be null.
            /// </summary>
            public DaliLineStateProgress(DaliLineStateProgress source)
                : this(source.State, source.Progress, source.Minimum, source.Maximum)
            {
            }

            /// <summary>
            /// Set from engine events in HandleLineEngineChanged. None is never produced there, and
            /// a new line object starts as Disconnected.
            /// </summary>
            public enum LineState
            {
                None,
                Ready,
                Connected,
                Disconnected,
                Scanning,
                ScanningBallasts,
                ScanningInputs,
                Addressing,
                AddressingBallasts,
                AddressingInputs,
                Initializing
            }

            public readonly double Minimum;
            public readonly double Maximum;
            public readonly double Progress;
            public readonly LineState State;
        }

        /// <summary>
        /// Last snapshot raised through FireLineState, starting as Disconnected. It is replaced as
        /// a whole object on each change, so a reader holds either the old or the new snapshot,
        /// never a mix of the two.
        /// </summary>
        public DaliLineStateProgress CurrentLineState;

        /// <summary>
        /// Takes the engine's input type and invalid-input flag before subscribing to its events,
        /// so the cached values exist before the first engine event can change them.
        /// </summary>
        internal ExternalDaliLine(IDaliLineEngine lineEngine, IDevicesManager deviceManager, DaliManager daliManager,
            string displayName, Action decWaitingForMassInitializingDeviceCounter, IDataCollector dataCollector,
            IDateTimeProvider dateTimeProvider)
        {
            _decWaitingForMassInitializingDeviceCounter = decWaitingForMassInitializingDeviceCounter;
            LineEngine = lineEngine;
            // Each line owns its own factory, which builds the live device objects in
            // AddLiveDevice.
            _daliLiveDeviceFactory = new LiveDaliDeviceFactory();
            _deviceManager = deviceManager;
            _daliManager = daliManager;
            _displayName = displayName;
            _isDisposed = false;
            _dataCollector = dataCollector;
            _dateTimeProvider = dateTimeProvider;
            // -1 means no line number. While LineNo stays negative, OnSendDaliFrameToDevice drops
            // frames, and a connect request passes 255.
            LineNo = -1;
            _lineInputType = lineEngine.LineInputType;

            // Pushes the constructor's name to the engine. The local property already holds the
            // same value, so no PropertyChanged is raised here.
            UpdateDisplayName(DisplayName);
            _hasInvalidInputDevices = lineEngine.HasInvalidInputDevices;

            // The four engine handlers are attached only after all fields are set. Dispose
            // detaches the same four.
            LineEngine.DevicePropertyChanged += HandleLineEngineDevicePropertyChanged;
            LineEngine.LineEngineChanged += HandleLineEngineChanged;
            LineEngine.UnaddressedDevicesPresentChanged += OnLineEngineUnaddressedDevicesPresentChanged;
            LineEngine.PropertyChanged += HandleLineEnginePropertyChanged;

            // Initial state before any engine event, so CurrentLineState is never null.
            CurrentLineState = new DaliLineStateProgress(DaliLineStateProgress.LineState.Disconnected);
        }

        /// <summary>
        /// Idempotent: the flag is set before any other step, so a repeated call returns at once.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            LineEngine.StopEngineThread();
            LineEngine.PropertyChanged -= HandleLineEnginePropertyChanged;
            LineEngine.UnaddressedDevicesPresentChanged -= OnLineEngineUnaddressedDevicesPresentChanged;
            LineEngine.DevicePropertyChanged -= HandleLineEngineDevicePropertyChanged;
            LineEngine.LineEngineChanged -= HandleLineEngineChanged;

            // The map is copied and cleared under the lock. Each device is then removed from the
            // devices manager outside the lock, so the manager calls stay out of the critical
            // section.
            List<ILiveDaliDevice> liveDevices;
            lock (_deviceAccess)
            {
                liveDevices = _liveDeviceDict.Values.ToList();
                _liveDeviceDict.Clear();
            }

            foreach (ILiveDaliDevice device in liveDevices)
            {
                _deviceManager.RemoveLiveDevice(device);
            }

            // DisconnectInterface is skipped when no interface is attached. Afterwards both
            // interface references are cleared and LineNo goes back to -1, the same state as a
            // newly built line.
            if (Interface != null)
            {
                DisconnectInterface(Interface);
            }

            BusInterface = null;
            Interface = null;
            LineNo = -1;
        }

        public Guid AssignedSystemDeviceId
        {
            get;
            set;
        }

        /// <summary>
        /// The line's identity is its engine's id. LineId goes into the addresses of state events,
        /// and AddLiveDevice reads the same value from LineEngine.Id.
        /// </summary>
        public Guid LineId => LineEngine.Id;

        /// <summary>
        /// The setter raises PropertyChanged only on a real change and does not touch the engine.
        /// UpdateDisplayName sets both.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }

            set
            {
                if (_displayName == value)
                {
                    return;
                }

                _displayName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Mirrors the engine flag. An error is logged only on the change to true; clearing the
        /// flag is silent, and setting the same value again does nothing.
        /// </summary>
        public bool HasInvalidInputDevices
        {
            get
            {
                return _hasInvalidInputDevices;
            }

            set
            {
                if (_hasInvalidInputDevices == value)
                {
                    return;
                }

                _hasInvalidInputDevices = value;
                OnPropertyChanged();

                if (_hasInvalidInputDevices)
                {
                    _logBook.Error($"There are different Input Device Types of DALI2-Input and SYROVIO-Input devices connected to the Line:'{DisplayName}'!\nBe sure that you only connect DALI2-Inputs or SYROVIO-Inputs to one line.");
                }
            }
        }

        /// <summary>
        /// Line number on the interface, or -1 for none. A non-negative value tags every controller
        /// frame sent for this line and is passed to LineEngine.Connect when it is below 255.
        /// </summary>
        public int LineNo { get; private set; }

        /// <summary>
        /// The setter notifies listeners first and then forwards the value to the engine. An equal
        /// value does neither.
        /// </summary>
        public DaliLineInputType LineInputType
        {
            get
            {
                return _lineInputType;
            }

            set
            {
                if (_lineInputType == value)
                {
                    return;
                }

                _lineInputType = value;
                OnPropertyChanged();
                LineEngine.LineInputType = _lineInputType;
            }
        }

        internal IDaliLineEngine LineEngine { get; }

        /// <summary>
        /// Many methods dereference Interface. The Start... methods also read
        /// Interface.LiveInterface, so Interface must be set before they are called.
        /// </summary>
        internal IDaliInterface Interface { get; private set; }

        internal IBusInterface BusInterface { get; private set; }

        /// <summary>
        /// Raised by AddLiveDevice with the exact instance number of the new entry. DeviceRemoved
        /// and DeviceLost always carry instance 255.
        /// </summary>
        public event EventHandler<DaliDeviceAddress> DeviceAdd;

        public event EventHandler<DaliDeviceAddress> DeviceFound;

        public event EventHandler<DaliDeviceAddress> DeviceLost;

        public event EventHandler<DaliDeviceAddress> DeviceRemoved;

        /// <summary>
        /// Raised by FireLineState after CurrentLineState has been updated.
        /// </summary>
        public event EventHandler<DaliLineStateProgress> RunningState;

        /// <summary>
        /// Carries an indication value with an address: the green component for SYROVIO inputs with
        /// instance 255, or 0 or 255 for DALI-2 input instances with their instance number.
        /// </summary>
        public event EventHandler<Torverex.Devices.Interfaces.Dali.DaliDeviceIndicateEventArgs> DeviceIndicate;

        /// <summary>
        /// Raised with info, error or warning state arguments. Their address always uses instance
        /// 255.
        /// </summary>
        public event EventHandler<Torverex.Devices.Interfaces.Dali.DaliDeviceStateEventArgs> DeviceStateChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Re-raised unchanged from the engine, with this line as sender.
        /// </summary>
        public event EventHandler<bool> UnaddressedDevicesPresentChanged;

        /// <summary>
        /// One map lookup under the lock. channelNo is used as the instance part of the key, so 255
        /// returns the whole device. Returns null when there is no entry.
        /// </summary>
        public ILiveDaliDevice GetLiveDevice(DaliProtocolType protocolType, byte shortAddress, byte channelNo)
        {
            lock (_deviceAccess)
            {
                ILiveDaliDevice liveDevice;
                if (_liveDeviceDict.TryGetValue(DaliDevicesEventArgs.ToDeviceAddressKey(protocolType, shortAddress, channelNo), out liveDevice))
                {
                    return liveDevice;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects the system devices of the matched instances of one device. It returns false
        /// with an empty list when the parent is unknown or no instance has a system device. The
        /// out list is never null.
        /// </summary>
        public bool GetMatchtedDaliSystemDeviceInstances(DaliProtocolType protocolType, byte shortAddress, out List<ISystemDevice> instanceSystemDevices)
        {
            instanceSystemDevices = new List<ISystemDevice>();
            List<ILiveDaliDevice> liveDevices;
            if (!GetLiveDaliDeviceInstances(true, protocolType, shortAddress, out liveDevices))
            {
                return false;
            }

            foreach (ILiveDaliDevice liveDevice in liveDevices)
            {
                instanceSystemDevices.Add(liveDevice.GetSystemDevice());
            }

            return instanceSystemDevices.Count > 0;
        }

        /// <summary>
        /// Finds the parent entry (instance 255) first, then scans the whole map for entries whose
        /// ParentLiveDevice is that same object reference. Example: a DALI-2 input at address 5
        /// with instances 0 and 1, where only instance 1 is matched, gives one entry with
        /// onlyMatched and two without. An unknown parent returns false with an empty list.
        /// </summary>
        public bool GetLiveDaliDeviceInstances(bool onlyMatched, DaliProtocolType protocolType, byte shortAddress, out List<ILiveDaliDevice> instanceLiveDevices)
        {
            instanceLiveDevices = new List<ILiveDaliDevice>();
            ILiveDaliDevice liveDevice = GetLiveDevice(protocolType, shortAddress, 255);
            if (liveDevice == null)
            {
                return false;
            }

            // The parent lookup and this scan each take the lock on their own, and null map values
            // are skipped.
            lock (_deviceAccess)
            {
                foreach (ILiveDaliDevice device in _liveDeviceDict.Values)
                {
                    if (device != null)
                    {
                        if (device.ParentLiveDevice == liveDevice)
                        {
                            if (!onlyMatched || device.HasSystemDevice)
                            {
                                instanceLiveDevices.Add(device);
                            }
                        }
                    }
                }
            }

            return instanceLiveDevices.Count > 0;
        }

        public void ExecuteDeviceInstantCommand(DaliInstantDeviceCommand command)
        {
            LineEngine.ExecuteDeviceInstantCommand(command);
        }

        /// <summary>
        /// DALI short addresses run from 0 to 63, so larger values are ignored without error.
        /// doIdentify is sent as the command argument 1 or 0.
        /// </summary>
        public void SetIdentifySingleDevice(DaliProtocolType protocolType, byte shortAddress, bool doIdentify)
        {
            if (shortAddress >= 64)
            {
                return;
            }

            LineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(protocolType, DaliAddressType.Single, shortAddress, DaliInstantDeviceCommand.InstantCommandType.BaseIdentify, (uint)(doIdentify ? 1 : 0)));
        }

        /// <summary>
        /// Identify sent with broadcast addressing to all devices of the given protocol type on the
        /// line. It passes 0 in the short address slot.
        /// </summary>
        public void SetIdentifyLineDevices(DaliProtocolType protocolType, bool doIdentify)
        {
            LineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(protocolType, DaliAddressType.Broadcast, 0, DaliInstantDeviceCommand.InstantCommandType.BaseIdentify, (uint)(doIdentify ? 1 : 0)));
        }

        /// <summary>
        /// Only sets the engine's task mode, and only while the live interface exists and is
        /// online. Otherwise the request is dropped without any result or log.
        /// </summary>
        public void StartScanAndDeleteMultipleAddressed()
        {
            if (Interface.LiveInterface != null && Interface.LiveInterface.IsOnline)
            {
                LineEngine.TaskManageMode = TaskManageType.ScanDevicesAndRemoveMultipleShortAddresses;
            }
        }

        /// <summary>
        /// Same guard as the other start methods. The whole addressing run is left to the engine's
        /// task mode.
        /// </summary>
        public void StartAddressAll()
        {
            if (Interface.LiveInterface != null && Interface.LiveInterface.IsOnline)
            {
                LineEngine.TaskManageMode = TaskManageType.AddressAllDevices;
            }
        }

        /// <summary>
        /// Same guard. It differs from StartAddressAll only in the task mode handed to the engine.
        /// </summary>
        public void StartAddressUnaddressed()
        {
            if (Interface.LiveInterface != null && Interface.LiveInterface.IsOnline)
            {
                LineEngine.TaskManageMode = TaskManageType.AddressUnaddressedDevices;
            }
        }

        /// <summary>
        /// Same online guard. While the interface is offline, a stop request is dropped just like a
        /// start request.
        /// </summary>
        public void StopScanOrAddressing()
        {
            if (Interface.LiveInterface != null && Interface.LiveInterface.IsOnline)
            {
                LineEngine.TaskManageMode = TaskManageType.StopScanOrAddressDevices;
            }
        }

        /// <summary>
        /// Sends one attribute change. The address and instance map come from the device's bus
        /// address. The parameter list holds only the pairs for this attribute, which may be none,
        /// and AssignDeviceConfig is called even with an empty list.
        /// </summary>
        public void UpdateDeviceAttribute(ISystemDevice sysDevice, IAttributeAccessorBase attribute)
        {
            DaliProtocolType protocolType;
            byte shortAddress;
            DaliDeviceType deviceType;
            byte instanceNo;
            Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> instances;
            CreateConfigParamAddressFromSystemDevice(sysDevice, out protocolType, out shortAddress, out deviceType, out instanceNo, out instances);

            List<DaliKeyValuePair> configParams = new List<DaliKeyValuePair>();
            CreateConfigParamsFromSystemDeviceAttribute(_daliManager, sysDevice, attribute, instanceNo, ref configParams);

            LineEngine.AssignDeviceConfig(protocolType, shortAddress, instanceNo, sysDevice.ID, deviceType, instances, configParams);
        }

        /// <summary>
        /// Sends a device's full configuration: the instance-id pair for DALI-2 inputs, followed by
        /// the pairs built from every attribute.
        /// </summary>
        public void AddDevice(ISystemDevice device)
        {
            DaliProtocolType protocolType;
            byte shortAddress;
            byte instanceNo;
            DaliDeviceType deviceType;
            Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> instances;
            List<DaliKeyValuePair> configParams = CreateConfigParamsFromSystemDevice(_daliManager, device, out protocolType, out shortAddress, out instanceNo, out deviceType, out instances);
            LineEngine.AssignDeviceConfig(protocolType, shortAddress, instanceNo, device.ID, deviceType, instances, configParams);
        }

        /// <summary>
        /// Drops the stored configuration for the exact address, including the instance number. It
        /// does not change the live map.
        /// </summary>
        public void RemoveDevice(DaliDeviceAddress address)
        {
            LineEngine.RemoveDeviceConfig(address.ProtocolType, address.ShortAddress, address.InstanceNo);
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate over it while the map
        /// changes.
        /// </summary>
        public ILiveDaliDevice[] GetLiveDevices()
        {
            lock (_deviceAccess)
            {
                return _liveDeviceDict.Values.ToArray();
            }
        }

        /// <summary>
        /// Sets the engine's name before the local one, so PropertyChanged listeners see an engine
        /// that already carries the name. A null engine makes the call a no-op.
        /// </summary>
        public void UpdateDisplayName(string name)
        {
            if (LineEngine == null)
            {
                return;
            }

            LineEngine.DisplayName = name;
            DisplayName = name;
        }

        /// <summary>
        /// These address-level operations forward to the engine and do not change the live map.
        /// </summary>
        public void DeleteDeviceShortAddress(DaliProtocolType protocolType, byte shortAddress)
        {
            LineEngine.DeleteRealDeviceShortAddress(protocolType, shortAddress);
        }

        public void ModifyRealDeviceShortAddress(DaliProtocolType protocolType, byte oldShortAddress, byte newShortAddress)
        {
            LineEngine.ModifyRealDeviceShortAddress(protocolType, oldShortAddress, newShortAddress);
        }

        public void RescanRealDevice(DaliProtocolType protocolType, byte shortAddress)
        {
            LineEngine.RescanRealDevice(protocolType, shortAddress);
        }

        public void ResetRealDevice(DaliProtocolType protocolType, byte shortAddress)
        {
            LineEngine.ResetRealDevice(protocolType, shortAddress);
        }

        public void RemoveRealDevice(DaliProtocolType protocolType, byte shortAddress)
        {
            LineEngine.RemoveRealDevice(protocolType, shortAddress);
        }

        protected virtual void FireDeviceAddEvent(DaliDeviceAddress e)
        {
            DeviceAdd?.Invoke(this, e);
        }

        protected virtual void FireDeviceFoundEvent(DaliDeviceAddress e)
        {
            DeviceFound?.Invoke(this, e);
        }

        protected virtual void FireDeviceLostEvent(DaliDeviceAddress e)
        {
            DeviceLost?.Invoke(this, e);
        }

        protected virtual void FireDeviceRemovedEvent(DaliDeviceAddress e)
        {
            DeviceRemoved?.Invoke(this, e);
        }

        /// <summary>
        /// Stores the snapshot before RunningState is raised, so handlers that read
        /// CurrentLineState see the new state.
        /// </summary>
        protected virtual void FireLineState(DaliLineStateProgress e)
        {
            CurrentLineState = e;
            RunningState?.Invoke(this, e);
        }

        protected virtual void FireDeviceIndicate(Torverex.Devices.Interfaces.Dali.DaliDeviceIndicateEventArgs e)
        {
            DeviceIndicate?.Invoke(this, e);
        }

        /// <summary>
        /// With no argument, the calling member's name is used, for example DisplayName from its
        /// setter.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnDeviceStateChanged(Torverex.Devices.Interfaces.Dali.DaliDeviceStateEventArgs e)
        {
            DeviceStateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Routes engine device-list events by type. Event types not listed here are ignored.
        /// </summary>
        internal virtual void OnChangeDevices(object sender, DaliDevicesEventArgs e)
        {
            switch (e.EventType)
            {
                case DaliDevicesEventArgs.DevicesEventType.Add:
                    OnDeviceAdd(e);
                    break;

                case DaliDevicesEventArgs.DevicesEventType.Remove:
                    OnDeviceRemove(e);
                    break;

                case DaliDevicesEventArgs.DevicesEventType.Found:
                    OnDeviceFound(e);
                    break;

                case DaliDevicesEventArgs.DevicesEventType.Lost:
                    OnDeviceLost(e);
                    break;

                case DaliDevicesEventArgs.DevicesEventType.DeviceTypesDoesNotMatchWithConfig:
                    // Mismatch events count only for real input instances; whole-device events
                    // (255) are ignored. The event's IsCollisionDetected value drives both the
                    // warning and the type-match flag, so the same event type both sets and clears
                    // the flag.
                    if (e.InstanceNo != 255)
                    {
                        if (e.IsCollisionDetected)
                        {
                            _logBook.Warn("The Matched DALI Input Instance has not the same type! Line '" + DisplayName + "' ShortAddress:" + e.ShortAddress + " InstanceNo:" + e.InstanceNo);
                        }

                        ILiveDaliDevice dev;
                        lock (_deviceAccess)
                        {
                            _liveDeviceDict.TryGetValue(e.DeviceAddressKey, out dev);
                        }

                        if (dev != null)
                        {
                            dev.SetTypeMatchError(e.IsCollisionDetected);
                        }
                    }

                    break;

                case DaliDevicesEventArgs.DevicesEventType.CollisionDetectedChanged:
                    OnDeviceCollisionDetectedChanged(e);
                    break;

                case DaliDevicesEventArgs.DevicesEventType.IsWaitForUpdateChanged:
                    OnDeviceIsWaitForUpdateChanged(e);
                    break;
            }
        }

        /// <summary>
        /// Gives the label used in device log lines. An unknown protocol type gives an empty
        /// string, so the log text then starts with a space.
        /// </summary>
        internal string DaliProtocolTypeToNiceString(DaliProtocolType protocolType)
        {
            switch (protocolType)
            {
                case DaliProtocolType.DaliStandard:
                    return "Ballast";
                case DaliProtocolType.SyrovioInput:
                    return "SYROVIO Input";
                case DaliProtocolType.DaliInput:
                    return "DALI Input";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Example: DaliInput, display name Hall and address 12 give "DALI Input Device on Line
        /// 'Hall' at Short Address #12".
        /// </summary>
        internal string CreateCommonDeviceLogString(DaliProtocolType protocolType, byte shortAddress)
        {
            return $"{this.DaliProtocolTypeToNiceString(protocolType)} Device on Line '{DisplayName}' at Short Address #{shortAddress}";
        }

        /// <summary>
        /// Wraps a frame from the engine into a controller frame tagged with this line's number and
        /// sends it through the interface. Frames are dropped while LineNo is negative.
        /// </summary>
        internal void OnSendDaliFrameToDevice(IDaliCommandFrame lineCommandFrame)
        {
            if (LineNo < 0 || LineEngine == null)
            {
                return;
            }

            // Exactly three data bytes are copied whatever BitCount says, so Data must hold at
            // least three. The priority enum is narrowed to a byte.
            IDaliCommandFrame frame = DaliInterfaceCommandFrame.CreateToControllerFrame((byte)LineNo, lineCommandFrame.Data[0], lineCommandFrame.Data[1], lineCommandFrame.Data[2], lineCommandFrame.BitCount, lineCommandFrame.SendTwice, (byte)lineCommandFrame.CommandPriority);
            Interface.SendDaliCommandFrame(frame);
        }

        /// <summary>
        /// Same online guard as the public start methods. A scan requested while offline is not
        /// queued.
        /// </summary>
        internal void StartScan()
        {
            if (Interface.LiveInterface != null && Interface.LiveInterface.IsOnline)
            {
                LineEngine.TaskManageMode = TaskManageType.ScanDevices;
            }
        }

        /// <summary>
        /// A change of the address attribute leads to a full configuration rebuild, because every
        /// pair and the instance map depend on the address. An invalid address sends nothing.
        /// </summary>
        internal void UpdateDeviceConfig(ISystemDevice device, IAttributeAccessorBase attribute)
        {
            if (attribute?.Descriptor is DaliDeviceAddressAttributeDescriptor)
            {
                if (((DaliDeviceAddress)attribute.GetValue()).IsValid == false)
                {
                    return;
                }
                else
                {
                    List<DaliKeyValuePair> configParams;
                    DaliProtocolType protocolType;
                    byte shortAddress;
                    DaliDeviceType deviceType;
                    byte instanceNo;
                    Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> instances;
                    configParams = CreateConfigParamsFromSystemDevice(_daliManager, device, out protocolType, out shortAddress, out instanceNo, out deviceType, out instances);
                    LineEngine.AssignDeviceConfig(protocolType, shortAddress, instanceNo, device.ID, deviceType, instances, configParams);
                }
            }
            else
            {
                // Any other attribute, null included, takes the single-attribute path. For null
                // that path sends an empty parameter list.
                UpdateDeviceAttribute(device, attribute);
            }
        }

        /// <summary>
        /// Only HasInvalidInputDevices is mirrored. The setter's change check means repeated
        /// notifications with the same value log only once.
        /// </summary>
        private void HandleLineEnginePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "HasInvalidInputDevices":
                    HasInvalidInputDevices = LineEngine.HasInvalidInputDevices;
                    break;
            }
        }

        private void OnLineEngineUnaddressedDevicesPresentChanged(object sender, bool unaddressedDevicesPresent)
        {
            UnaddressedDevicesPresentChanged?.Invoke(this, unaddressedDevicesPresent);
        }

        /// <summary>
        /// Takes the entry out under the lock. RemoveLiveDevice then removes it from the devices
        /// manager and, for a DALI-2 input parent, its instances as well. DeviceRemoved is raised
        /// even when no entry existed, always with instance 255.
        /// </summary>
        private void OnDeviceRemove(DaliDevicesEventArgs e)
        {
            ILiveDaliDevice liveDevice;
            lock (_deviceAccess)
            {
                if (_liveDeviceDict.TryGetValue(e.DeviceAddressKey, out liveDevice))
                {
                    _liveDeviceDict.Remove(e.DeviceAddressKey);
                }
            }

            this.RemoveLiveDevice(liveDevice);
            FireDeviceRemovedEvent(new DaliDeviceAddress(e.LineEngineId, e.ProtocolType, e.ShortAddress, 255));
        }

        /// <summary>
        /// Maps the engine's device type to the system device type of the live device. An unmapped
        /// type adds nothing and raises no event.
        /// </summary>
        private void OnDeviceAdd(DaliDevicesEventArgs e)
        {
            ISystemDeviceType type;
            switch (e.DeviceType)
            {
                case DaliDeviceType.StdBallast:
                    type = DaliBallastType.DaliBallast;
                    break;

                case DaliDeviceType.OsmInput:
                    // SYROVIO inputs are registered under DaliInvalidInput.
                    type = DaliOsmInputTypes.DaliInvalidInput;
                    break;

                case DaliDeviceType.OsmButtonSwitchInput:
                    type = DaliOsmInputTypes.DaliButton;
                    break;
                case DaliDeviceType.OsmLightSensorInput:
                    type = DaliOsmInputTypes.DaliLightSensor;
                    break;
                case DaliDeviceType.OsmMotionDetectorInput:
                    type = DaliOsmInputTypes.DaliPir;
                    break;

                case DaliDeviceType.StdInput:
                    type = DaliStdInputTypes.DaliStdInputDevice;
                    break;
                case DaliDeviceType.StdInputGeneric:
                    type = DaliStdInputTypes.DaliStdInputGeneric;
                    break;
                case DaliDeviceType.StdInputPushButton:
                    type = DaliStdInputTypes.DaliStdInputPushButton;
                    break;
                case DaliDeviceType.StdInputAbsoluteInput:
                    type = DaliStdInputTypes.DaliStdInputAbsolute;
                    break;
                case DaliDeviceType.StdInputOccupancySensor:
                    type = DaliStdInputTypes.DaliStdInputOccupancySensor;
                    break;
                case DaliDeviceType.StdInputLightSensor:
                    type = DaliStdInputTypes.DaliStdInputLightSensor;
                    break;

                default:
                    return;
            }

            AddLiveDevice(e.ProtocolType, e.ShortAddress, e.InstanceNo, type, e.IsCollisionDetected);
        }

        /// <summary>
        /// For a whole DALI-2 input device (instance 255), instances 0 to 31 are removed first,
        /// each taken from the map under the lock and then from the manager. The device's own key
        /// is removed afterwards; this is a no-op when the caller has already taken it out.
        /// </summary>
        private void RemoveLiveDevice(ILiveDaliDevice liveDevice)
        {
            if (liveDevice == null)
            {
                return;
            }

            if (liveDevice.RealDeviceAddress.ProtocolType == DaliProtocolType.DaliInput)
            {
                if (liveDevice.RealDeviceAddress.InstanceNo == 255)
                {
                    // A byte counter from 0 to 31. Each key takes the lock on its own, and the
                    // manager is called outside the lock.
                    for (byte i = 0; i < 32; i++)
                    {
                        uint iKey = DaliDevicesEventArgs.ToDeviceAddressKey(liveDevice.RealDeviceAddress.ProtocolType, liveDevice.RealDeviceAddress.ShortAddress, i);
                        ILiveDaliDevice liveInstance;
                        lock (_deviceAccess)
                        {
                            if (_liveDeviceDict.TryGetValue(iKey, out liveInstance))
                            {
                                _liveDeviceDict.Remove(iKey);
                            }
                        }

                        if (liveInstance != null)
                        {
                            _deviceManager.RemoveLiveDevice(liveInstance);
                        }
                    }
                }
            }

            lock (_deviceAccess)
            {
                _liveDeviceDict.Remove(DaliDevicesEventArgs.ToDeviceAddressKey(liveDevice.RealDeviceAddress.ProtocolType, liveDevice.RealDeviceAddress.ShortAddress, liveDevice.RealDeviceAddress.InstanceNo));
            }

            _deviceManager.RemoveLiveDevice(liveDevice);
        }

        /// <summary>
        /// Builds a live device for one address and registers it in the map and the devices
        /// manager. Any existing entry under the same key is dropped from the map first, so the Add
        /// below does not throw for a device that is added again.
        /// </summary>
        private void AddLiveDevice(DaliProtocolType protocolType, byte shortAddress, byte instanceNo, ISystemDeviceType type, bool isCollisionDetected)
        {
            DaliDeviceAddress address = new DaliDeviceAddress(LineEngine.Id, protocolType, shortAddress, instanceNo);
            // Descriptor of a read-only LiveName property with an empty default, handed to the
            // factory for each new live device.
            var defLiveName = new Torverex.Contracts.Internal.Devices.StringPropertyDescriptor("LiveName", PropertyAccess.Read, true, "The name of the device.", string.Empty);

            uint addressKey = DaliDevicesEventArgs.ToDeviceAddressKey(protocolType, shortAddress, instanceNo);
            lock (_deviceAccess)
            {
                if (_liveDeviceDict.ContainsKey(addressKey))
                {
                    _liveDeviceDict.Remove(addressKey);
                }
            }

            ILiveDaliDevice daliCtrlGearIl = null;
            // DALI-2 input instances are linked to their whole-device entry, which must already be
            // in the map to be found; otherwise the parent passed is null. Ballasts, SYROVIO
            // inputs and whole devices get no parent.
            if (protocolType == DaliProtocolType.DaliInput && instanceNo != 255)
            {
                lock (_deviceAccess)
                {
                    this._liveDeviceDict.TryGetValue(DaliDevicesEventArgs.ToDeviceAddressKey(protocolType, shortAddress, 255), out daliCtrlGearIl);
                }
            }

            ILiveDaliDevice liveDevice = _daliLiveDeviceFactory.Create(_deviceManager, daliCtrlGearIl, address, LineEngine, type, defLiveName, isCollisionDetected);
            lock (_deviceAccess)
            {
                _liveDeviceDict.Add(addressKey, liveDevice);
            }

            // The manager learns of the device before DeviceAdd is raised, so listeners can look
            // it up there.
            _deviceManager.AddLiveDevice(liveDevice, type);
            FireDeviceAddEvent(new DaliDeviceAddress(LineEngine.Id, protocolType, shortAddress, instanceNo));
            // Only whole devices count for the mass-initialization callback; instances do not.
            if (instanceNo == 255)
            {
                this._decWaitingForMassInitializingDeviceCounter?.Invoke();
            }

            // Every new live device starts offline. OnDeviceFound later sets it online.
            liveDevice.SetIsOnline(false);
        }

        /// <summary>
        /// Marks the device offline, raises DeviceLost and a DeviceLost state event, then logs. A
        /// device known to the model is logged as an error, an unknown one only as a warning. A
        /// null Interface, Device or Model makes the device count as unmatched.
        /// </summary>
        private void OnDeviceLost(DaliDevicesEventArgs e)
        {
            ILiveDaliDevice liveDevice;
            lock (_deviceAccess)
            {
                _liveDeviceDict.TryGetValue(e.DeviceAddressKey, out liveDevice);
            }

            if (liveDevice != null)
            {
                liveDevice.SetIsOnline(false);
            }

            FireDeviceLostEvent(new DaliDeviceAddress(e.LineEngineId, e.ProtocolType, e.ShortAddress, 255));
            FireDaliDeviceStateEvent(Torverex.Devices.Interfaces.Dali.DaliDeviceInfoStateEventArgs.DeviceStateConnectionType.DeviceLost, e.DeviceId, LineId, e.ProtocolType, e.ShortAddress);
            ISystemDevice device = Interface?.Device?.Model?.GetDevice(e.DeviceId);
            if (device == null)
            {
                _logBook.Warn("Lost unmatched " + this.CreateCommonDeviceLogString(e.ProtocolType, e.ShortAddress));
            }
            else
            {
                _logBook.Error($"Lost matched '{device.Name}' {this.CreateCommonDeviceLogString(e.ProtocolType, e.ShortAddress)}");
            }
        }

        /// <summary>
        /// Sets the device online and refreshes its collision flag. Logging has three cases: an
        /// empty device id, an id that is not in the model, and a matched device.
        /// </summary>
        private void OnDeviceFound(DaliDevicesEventArgs e)
        {
            ILiveDaliDevice liveDevice;
            lock (_deviceAccess)
            {
                _liveDeviceDict.TryGetValue(e.DeviceAddressKey, out liveDevice);
            }

            if (liveDevice != null)
            {
                liveDevice.SetIsOnline(true);
                liveDevice.SetIsCollision(e.IsCollisionDetected);
            }

            FireDaliDeviceStateEvent(Torverex.Devices.Interfaces.Dali.DaliDeviceInfoStateEventArgs.DeviceStateConnectionType.DeviceFound, e.DeviceId, LineId, e.ProtocolType, e.ShortAddress);
            if (e.DeviceId == Guid.Empty)
            {
                _logBook.Info("Found unmatched " + this.CreateCommonDeviceLogString(e.ProtocolType, e.ShortAddress));
            }
            else
            {
                ISystemDevice device = Interface?.Device?.Model?.GetDevice(e.DeviceId);
                if (device == null)
                {
                    _logBook.Info("Found unmatched " + this.CreateCommonDeviceLogString(e.ProtocolType, e.ShortAddress) + " [Device ID found not in Model]");
                }
                else
                {
                    _logBook.Info($"Found matched '{device.Name}' {this.CreateCommonDeviceLogString(e.ProtocolType, e.ShortAddress)}");
                }
            }
        }

        /// <summary>
        /// Updates the collision flag and reports it as a DeviceFound state event. The same three
        /// logging cases as in OnDeviceFound follow.
        /// </summary>
        private void OnDeviceCollisionDetectedChanged(DaliDevicesEventArgs e)
        {
            ILiveDaliDevice liveDevice;
            lock (_deviceAccess)
            {
                _liveDeviceDict.TryGetValue(e.DeviceAddressKey, out liveDevice);
            }

            if (liveDevice != null)
            {
                liveDevice.SetIsCollision(e.IsCollisionDetected);
            }

            FireDaliDeviceStateEvent(Torverex.Devices.Interfaces.Dali.DaliDeviceInfoStateEventArgs.DeviceStateConnectionType.DeviceFound, e.DeviceId, LineId, e.ProtocolType, e.ShortAddress);
            if (e.DeviceId == Guid.Empty)
            {
                _logBook.Info("Address Collision Detected " + this.CreateCommonDeviceLogString(e.ProtocolType, e.ShortAddress));
            }
            else
            {
                ISystemDevice device = Interface?.Device?.Model?.GetDevice(e.DeviceId);
                if (device == null)
                {
                    _logBook.Info("Address Collision Detected " + this.CreateCommonDeviceLogString(e.ProtocolType, e.ShortAddress) + " [Device ID found not in Model]");
                }
                else
                {
                    _logBook.Info($"Address Collision Detected '{device.Name}' {this.CreateCommonDeviceLogString(e.ProtocolType, e.ShortAddress)}");
                }
            }
        }

        /// <summary>
        /// Sets the wait-for-update flag from the event's IsCollisionDetected field. A missing
        /// entry is ignored.
        /// </summary>
        private void OnDeviceIsWaitForUpdateChanged(DaliDevicesEventArgs e)
        {
            ILiveDaliDevice liveDevice;
            lock (_deviceAccess)
            {
                _liveDeviceDict.TryGetValue(e.DeviceAddressKey, out liveDevice);
            }

            if (liveDevice != null)
            {
                liveDevice.SetIsWaitForUpdate(e.IsCollisionDetected);
            }
        }

        private void HandleLineEngineDevicePropertyChanged(object sender, DaliDevicePropertyEventArgs e)
        {
            // Only confirmed property values update live devices and data collection. A read error
            // passes only for the status and random address properties, whose handlers report it;
            // all other event types are dropped here.
            if (e.EventType != DaliDevicePropertyEventArgs.PropertyEventType.ValueConfirmed &&
                !(e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.ValueError &&
                  (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdStatus ||
                   e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdStatusError ||
                   e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdRandomAddress)))
            {
                return;
            }

            // Events of other protocol types pass the filter above but are not handled.
            switch (e.ProtocolType)
            {
                case DaliProtocolType.SyrovioInput:
                    OnOsmInputPropertyConfirmed(e);
                    break;
                case DaliProtocolType.DaliInput:
                    OnStdInputPropertyConfirmed(e);
                    break;

                case DaliProtocolType.DaliStandard:
                    OnBallastPropertyConfirmed(e);
                    break;
            }
        }

        /// <summary>
        /// Phase events that report progress copy the value and range from e.Progress; the others
        /// use zeros. Unlisted event types leave CurrentLineState unchanged.
        /// </summary>
        private void HandleLineEngineChanged(object sender, DaliLineEngineEventArgs e)
        {
            switch (e.EventType)
            {
                case DaliLineEngineEventArgs.DaliLineEngineEventType.Connected:
                    FireLineState(new DaliLineStateProgress(DaliLineStateProgress.LineState.Connected));
                    break;

                case DaliLineEngineEventArgs.DaliLineEngineEventType.Disconnected:
                    FireLineState(new DaliLineStateProgress(DaliLineStateProgress.LineState.Disconnected));
                    break;

                case DaliLineEngineEventArgs.DaliLineEngineEventType.Scanning:
                    FireLineState(new DaliLineStateProgress(DaliLineStateProgress.LineState.Scanning));
                    break;

                case DaliLineEngineEventArgs.DaliLineEngineEventType.ScanningBallasts:
                    FireLineState(new DaliLineStateProgress(DaliLineStateProgress.LineState.ScanningBallasts, e.Progress.Progress, e.Progress.Minimum, e.Progress.Maximum));
                    break;

                case DaliLineEngineEventArgs.DaliLineEngineEventType.ScanningInputs:
                    FireLineState(new DaliLineStateProgress(DaliLineStateProgress.LineState.ScanningInputs, e.Progress.Progress, e.Progress.Minimum, e.Progress.Maximum));
                    break;

                case DaliLineEngineEventArgs.DaliLineEngineEventType.Addressing:
                    FireLineState(new DaliLineStateProgress(DaliLineStateProgress.LineState.Addressing));
                    break;

                case DaliLineEngineEventArgs.DaliLineEngineEventType.AddressingBallasts:
                    FireLineState(new DaliLineStateProgress(DaliLineStateProgress.LineState.AddressingBallasts, e.Progress.Progress, e.Progress.Minimum, e.Progress.Maximum));
                    break;

                case DaliLineEngineEventArgs.DaliLineEngineEventType.AddressingInputs:
                    FireLineState(new DaliLineStateProgress(DaliLineStateProgress.LineState.AddressingInputs, e.Progress.Progress, e.Progress.Minimum, e.Progress.Maximum));
                    break;

                case DaliLineEngineEventArgs.DaliLineEngineEventType.Initializing:
                    FireLineState(new DaliLineStateProgress(DaliLineStateProgress.LineState.Initializing, e.Progress.Progress, e.Progress.Minimum, e.Progress.Maximum));
                    break;

                case DaliLineEngineEventArgs.DaliLineEngineEventType.Ready:
                    FireLineState(new DaliLineStateProgress(DaliLineStateProgress.LineState.Ready));
                    break;
            }
        }

        /// <summary>
        /// Handles SYROVIO input properties by exact property id. Ids not listed are ignored.
        /// </summary>
        private void OnOsmInputPropertyConfirmed(DaliDevicePropertyEventArgs e)
        {
            // Builds a readable status from the status byte, logs each set bit and stores the text
            // on the matched live device. Example: 0x09 gives "Input Device Error and Quiescent
            // Mode Enabled" and one DeviceError state event; 0x00 gives "O.K."; a read error gives
            // the communication error text with no bit checks.
            if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdStatus)
            {
                string devLogText = string.Empty;

                // The model lookup gives the name prefix for log lines and decides whether the
                // status text is stored. Unmatched devices get log lines only.
                ISystemDevice device = Interface?.Device?.Model?.GetDevice(e.DeviceId);
                if (device != null)
                {
                    devLogText = "'" + device.Name + "' ";
                }

                devLogText = devLogText + this.CreateCommonDeviceLogString(e.ProtocolType, e.ShortAddress) + " ";
                string devStatusText = "";

                if (e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.ValueError)
                {
                    devStatusText = _communicationErrorText;
                }
                else
                {
                    // Only bits 0x01, 0x04, 0x08, 0x20 and 0x40 are decoded. Other bits leave the
                    // text unchanged, so a value with only such bits reads "O.K.".
                    byte devStatusByte = (byte)e.Value;

                    if ((devStatusByte & 0x01) != 0)
                    {
                        _logBook.ErrorFormat(devLogText + "has Input Device Error");
                        devStatusText = devStatusText + "Input Device Error";
                        FireDaliDeviceStateEvent(Torverex.Devices.Interfaces.Dali.DaliDeviceErrorStateEventArgs.DeviceStateErrorType.DeviceError, e.DeviceId, LineId, e.ProtocolType, e.ShortAddress);
                    }

                    if ((devStatusByte & 0x04) != 0)
                    {
                        _logBook.InfoFormat(devLogText + "has Signal Generation Enabled");
                        if (devStatusText != "")
                        {
                            devStatusText = devStatusText + " and ";
                        }

                        devStatusText = devStatusText + "Signal Generation Enabled";
                    }

                    if ((devStatusByte & 0x08) != 0)
                    {
                        _logBook.WarnFormat(devLogText + "has Quiescent Mode Enabled");
                        if (devStatusText != "")
                        {
                            devStatusText = devStatusText + " and ";
                        }

                        devStatusText = devStatusText + "Quiescent Mode Enabled";
                    }

                    if ((devStatusByte & 0x20) != 0)
                    {
                        _logBook.InfoFormat(devLogText + "is in Master Channel In The Loop");
                        if (devStatusText != "")
                        {
                            devStatusText = devStatusText + " and ";
                        }

                        devStatusText = devStatusText + "in Master Channel In The Loop";
                    }

                    if ((devStatusByte & 0x40) != 0)
                    {
                        _logBook.Warn("Device is missing an address");
                        if (devStatusText != "")
                        {
                            devStatusText = devStatusText + " and ";
                        }

                        devStatusText = devStatusText + "missing address";
                    }

                    if (devStatusText == "")
                    {
                        _logBook.InfoFormat(devLogText + "status is O.K.");
                        devStatusText = devStatusText + "O.K.";
                    }
                }

                // The live device comes from the devices manager's managed-device record, not from
                // the local map.
                if (device != null)
                {
                    if (this._deviceManager.GetManagedDevice(device)?.LiveDevice is ILiveDaliDevice liveDevice)
                    {
                        liveDevice.DeviceStatus = devStatusText;
                    }
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdArgbVisualization)
            {
                byte r, g, b, a;
                // Only the green component drives the indication of SYROVIO inputs. Red, blue and
                // alpha are unpacked but not used.
                DaliGeneric.UIntToArgb((uint)e.Value, out r, out g, out b, out a);
                this.FireDeviceIndicate(new Torverex.Devices.Interfaces.Dali.DaliDeviceIndicateEventArgs(g, new DaliDeviceAddress(e.LineEngineId, e.ProtocolType, e.ShortAddress, 255)));
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdRandomAddress)
            {
                // A read error on the random address is reported as a short-address conflict. A
                // confirmed value does nothing here.
                if (e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.ValueError)
                {
                    this.FireDaliDeviceStateEvent(Torverex.Devices.Interfaces.Dali.DaliDeviceErrorStateEventArgs.DeviceStateErrorType.ShortAddressConflict, e.DeviceId, LineId, e.ProtocolType, e.ShortAddress);
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdLsLuxCurrent)
            {
                // Only matched devices are recorded. The value is unboxed as int and pushed on
                // channel 0 with the current time.
                if (e.DeviceId != Guid.Empty)
                {
                    int lsLuxCurrent = (int)e.Value;
                    _dataCollector.PushSensorData(e.DeviceId, TorverexSensorType.LightValue, 0, _dateTimeProvider.Now, lsLuxCurrent);
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdPirMotion)
            {
                // Each motion event of a matched device adds one to the shared counter. For
                // example, the third event on the line pushes 3, even when it comes from a
                // different detector.
                if (e.DeviceId != Guid.Empty)
                {
                    this._symplTracePirCounter += 1;
                    _dataCollector.PushSensorData(e.DeviceId, TorverexSensorType.Motion, 0, _dateTimeProvider.Now, this._symplTracePirCounter);
                }
            }
        }

        /// <summary>
        /// Matches on BasePropertyId, so one branch serves every instance, and e.InstanceNo picks
        /// the live instance. Most branches also require a value type, so a value of another type
        /// falls through every branch and is ignored.
        /// </summary>
        private void OnStdInputPropertyConfirmed(DaliDevicePropertyEventArgs e)
        {
            if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdArgbVisualization)
            {
                byte r, g, b, a;
                DaliGeneric.UIntToArgb(Convert.ToUInt32(e.Value), out r, out g, out b, out a);
                // A DALI-2 input instance indicates only when red and green are both 255, which
                // maps to 255. Every other colour maps to 0. The address keeps the instance
                // number, unlike the SYROVIO path, which always uses 255.
                this.FireDeviceIndicate(new Torverex.Devices.Interfaces.Dali.DaliDeviceIndicateEventArgs(r == 255 && g == 255 ? 255u : 0u, new DaliDeviceAddress(e.LineEngineId, e.ProtocolType, e.ShortAddress, e.InstanceNo)));
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceValuePollRateInMs && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.UInt)
            {
                // Milliseconds become whole seconds by integer division: 1500 becomes 1, and 999
                // becomes 0.
                uint pollRate = (uint)e.Value;
                // The direct casts in these branches expect the entry at the key to implement the
                // named interface. A missing entry gives null and is skipped.
                ILiveDaliInputInstance liveDaliInput = (ILiveDaliInputInstance)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveDaliInput != null)
                {
                    liveDaliInput.SetValuePollRateInSeconds((int)(pollRate / 1000));
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceResolution && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
            {
                uint resolution = Convert.ToUInt32(e.Value);
                ILiveDaliInputInstance liveDaliInput = (ILiveDaliInputInstance)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveDaliInput != null)
                {
                    liveDaliInput.SetResolution((int)resolution);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceEventFilter && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.UInt)
            {
                // The filter is stored whole, then split into per-event switches by instance kind:
                // bits 0 to 7 for push buttons and bits 0 to 4 for occupancy sensors. These are
                // the same weights the configuration side adds up. Example: 0x12 enables pressed
                // and long-press start on a push button.
                uint eventFilter = Convert.ToUInt32(e.Value);
                ILiveDaliInputInstance liveDaliInput = (ILiveDaliInputInstance)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveDaliInput != null)
                {
                    liveDaliInput.SetEventFilter((int)eventFilter);
                }

                // When liveDaliInput is null, both as-casts give null and no per-event switch is
                // set.
                ILiveDaliInputPushButton liveDaliInputPushButton = liveDaliInput as ILiveDaliInputPushButton;
                if (liveDaliInputPushButton != null)
                {
                    liveDaliInputPushButton.SetEnableButtonReleasedEvent(DaliGeneric.IsBitSet((int)eventFilter, 0));
                    liveDaliInputPushButton.SetEnableButtonPressedEvent(DaliGeneric.IsBitSet((int)eventFilter, 1));
                    liveDaliInputPushButton.SetEnableShortPressEvent(DaliGeneric.IsBitSet((int)eventFilter, 2));
                    liveDaliInputPushButton.SetEnableDoublePressEvent(DaliGeneric.IsBitSet((int)eventFilter, 3));
                    liveDaliInputPushButton.SetEnableLongPressStartEvent(DaliGeneric.IsBitSet((int)eventFilter, 4));
                    liveDaliInputPushButton.SetEnableLongPressRepeatEvent(DaliGeneric.IsBitSet((int)eventFilter, 5));
                    liveDaliInputPushButton.SetEnableLongPressStopEvent(DaliGeneric.IsBitSet((int)eventFilter, 6));
                    liveDaliInputPushButton.SetEnableButtonStuckFreeEvent(DaliGeneric.IsBitSet((int)eventFilter, 7));
                }
                else
                {
                    ILiveDaliInputOccupancySensor liveDaliInputOccupancySensor = liveDaliInput as ILiveDaliInputOccupancySensor;
                    if (liveDaliInputOccupancySensor != null)
                    {
                        liveDaliInputOccupancySensor.SetEnableOccupiedEvent(DaliGeneric.IsBitSet((int)eventFilter, 0));
                        liveDaliInputOccupancySensor.SetEnableVacantEvent(DaliGeneric.IsBitSet((int)eventFilter, 1));
                        liveDaliInputOccupancySensor.SetEnableRepeatEvent(DaliGeneric.IsBitSet((int)eventFilter, 2));
                        liveDaliInputOccupancySensor.SetEnableMovementEvent(DaliGeneric.IsBitSet((int)eventFilter, 3));
                        liveDaliInputOccupancySensor.SetEnableNoMovementEvent(DaliGeneric.IsBitSet((int)eventFilter, 4));
                    }
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceEventPriority && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
            {
                byte eventPriority = Convert.ToByte(e.Value);
                ILiveDaliInputInstance liveDaliInput = (ILiveDaliInputInstance)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveDaliInput != null)
                {
                    liveDaliInput.SetEventPriority(eventPriority);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdMemoryBanksInfo && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.String)
            {
                // Memory bank info is a string and is passed to the device as received.
                ILiveDaliInputDevice liveDaliOsmInputDevice = (ILiveDaliInputDevice)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveDaliOsmInputDevice != null)
                {
                    liveDaliOsmInputDevice.SetValueMemoryBanks((string)e.Value);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdGtin && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.ULong)
            {
                ILiveDaliInputDevice liveDaliInputDevice = (ILiveDaliInputDevice)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveDaliInputDevice != null)
                {
                    liveDaliInputDevice.SetValueGtin((ulong)e.Value);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstancePbShortTimerTarget && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.UInt)
            {
                // The short and double timer targets are passed unscaled, unlike the repeat timer
                // below.
                int target = Convert.ToInt32(e.Value);
                ILiveDaliInputPushButton pb = (ILiveDaliInputPushButton)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (pb != null)
                {
                    pb.SetShortTimer(target);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstancePbDoubleTimerTarget && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.UInt)
            {
                int target = Convert.ToInt32(e.Value);
                ILiveDaliInputPushButton pb = (ILiveDaliInputPushButton)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (pb != null)
                {
                    pb.SetDoubleTimer(target);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstancePbRepeatTimer && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
            {
                byte rawTimer = Convert.ToByte(e.Value);
                ILiveDaliInputPushButton pb = (ILiveDaliInputPushButton)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (pb != null)
                {
                    // The raw byte counts steps of 20, the inverse of the division by 20 on the
                    // configuration side: raw 7 becomes 140.
                    pb.SetRepeatTimer(rawTimer * 20);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstancePbStuckTimer && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
            {
                byte rawTimer = Convert.ToByte(e.Value);
                ILiveDaliInputPushButton pb = (ILiveDaliInputPushButton)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (pb != null)
                {
                    // The stuck timer and the report timers are passed as raw bytes.
                    pb.SetStuckTimer(rawTimer);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceAbIsSwitch && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
            {
                // 0 means slider; any other value means switch.
                DaliStdInputAbsoluteMode mode = Convert.ToByte(e.Value) == 0 ? DaliStdInputAbsoluteMode.Slider : DaliStdInputAbsoluteMode.Switch;
                ILiveDaliInputAbsolute liveInput = (ILiveDaliInputAbsolute)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveInput != null)
                {
                    liveInput.SetMode(mode);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceAbDeadtimeTimer && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
            {
                byte rawTimer = Convert.ToByte(e.Value);
                ILiveDaliInputAbsolute liveInput = (ILiveDaliInputAbsolute)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveInput != null)
                {
                    // Raw steps of 0.05: raw 20 becomes 1.0. The configuration side divides by
                    // 0.05, or multiplies by 1000 and divides by 50, which is the same factor.
                    liveInput.SetDeadtimeTimer(rawTimer * 0.05);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceAbReportTimer && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
            {
                byte rawTimer = Convert.ToByte(e.Value);
                ILiveDaliInputAbsolute liveInput = (ILiveDaliInputAbsolute)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveInput != null)
                {
                    liveInput.SetReportTimer(rawTimer);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceOsDeadtimeTimer && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
            {
                byte rawTimer = Convert.ToByte(e.Value);
                ILiveDaliInputOccupancySensor liveInput = (ILiveDaliInputOccupancySensor)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveInput != null)
                {
                    // Same 0.05 step as for absolute inputs: raw 40 becomes 2.0.
                    liveInput.SetDeadtimeTimer(rawTimer * 0.05);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceOsReportTimer && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
            {
                byte rawTimer = Convert.ToByte(e.Value);
                ILiveDaliInputOccupancySensor liveInput = (ILiveDaliInputOccupancySensor)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveInput != null)
                {
                    liveInput.SetReportTimer(rawTimer);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceOsHoldTimer && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
            {
                byte rawTimer = Convert.ToByte(e.Value);
                ILiveDaliInputOccupancySensor liveInput = (ILiveDaliInputOccupancySensor)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveInput != null)
                {
                    // Raw steps of 10: raw 30 becomes 300. The configuration side multiplies by 10
                    // and divides by 100, which is a division by 10.
                    liveInput.SetHoldTimer(rawTimer * 10);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceLsDeadtimeTimer && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
            {
                byte rawTimer = Convert.ToByte(e.Value);
                ILiveDaliInputLightSensor liveInput = (ILiveDaliInputLightSensor)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveInput != null)
                {
                    // Same 0.05 step as the other deadtime timers.
                    liveInput.SetDeadtimeTimer(rawTimer * 0.05);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceLsReportTimer && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
            {
                byte rawTimer = Convert.ToByte(e.Value);
                ILiveDaliInputLightSensor liveInput = (ILiveDaliInputLightSensor)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveInput != null)
                {
                    liveInput.SetReportTimer(rawTimer);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceLsHysteresis && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
            {
                byte rawValue = Convert.ToByte(e.Value);
                ILiveDaliInputLightSensor liveInput = (ILiveDaliInputLightSensor)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveInput != null)
                {
                    // Hysteresis values are passed as raw bytes, both here and on the
                    // configuration side.
                    liveInput.SetHysteresis(rawValue);
                }
            }
            else if (e.BasePropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceLsHysteresisMin && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
            {
                byte rawValue = Convert.ToByte(e.Value);
                ILiveDaliInputLightSensor liveInput = (ILiveDaliInputLightSensor)GetLiveDaliInputByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress, e.InstanceNo);
                if (liveInput != null)
                {
                    liveInput.SetHysteresisMin(rawValue);
                }
            }
        }

        /// <summary>
        /// Handles ballast properties by exact property id. Several branches return early on an
        /// unexpected value type.
        /// </summary>
        private void OnBallastPropertyConfirmed(DaliDevicePropertyEventArgs e)
        {
            // Same scheme as the SYROVIO status, with different bits: 0x01 control gear failure
            // (text "Status Error"), 0x02 lamp failure, 0x20 reset, 0x40 missing address, 0x80
            // power cycle seen. Example: 0x82 gives "Lamp Failure and Power Cycle Seen" together
            // with a LampFailure error event and a PowerCycleSeen info event.
            if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdStatusError)
            {
                string devLogText = string.Empty;
                ISystemDevice device = Interface?.Device?.Model?.GetDevice(e.DeviceId);
                if (device != null)
                {
                    devLogText = "'" + device.Name + "' ";
                }

                devLogText = devLogText + this.CreateCommonDeviceLogString(e.ProtocolType, e.ShortAddress) + " ";
                string deviceStatus = "";

                if (e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.ValueError)
                {
                    deviceStatus = _communicationErrorText;
                }
                else
                {
                    byte status = (byte)e.Value;
                    if ((status & 0x01) != 0)
                    {
                        _logBook.ErrorFormat(devLogText + "has Control Gear Failure");
                        deviceStatus = deviceStatus + "Status Error";
                        FireDaliDeviceStateEvent(Torverex.Devices.Interfaces.Dali.DaliDeviceErrorStateEventArgs.DeviceStateErrorType.ControlGearFailure, e.DeviceId, LineId, e.ProtocolType, e.ShortAddress);
                    }

                    if ((status & 0x02) != 0)
                    {
                        _logBook.ErrorFormat(devLogText + "has Lamp Failure");
                        if (deviceStatus != "")
                        {
                            deviceStatus = deviceStatus + " and ";
                        }

                        deviceStatus = deviceStatus + "Lamp Failure";
                        FireDaliDeviceStateEvent(Torverex.Devices.Interfaces.Dali.DaliDeviceErrorStateEventArgs.DeviceStateErrorType.LampFailure, e.DeviceId, LineId, e.ProtocolType, e.ShortAddress);
                    }

                    if ((status & 0x20) != 0)
                    {
                        _logBook.InfoFormat(devLogText + "is in Reset State");
                        if (deviceStatus != "")
                        {
                            deviceStatus = deviceStatus + " and ";
                        }

                        deviceStatus = deviceStatus + "in Reset State";
                    }

                    // Here a missing address also raises an AddressMissing warning state event,
                    // which the SYROVIO path does not.
                    if ((status & 0x40) != 0)
                    {
                        _logBook.Warn("Device is missing an address");
                        if (deviceStatus != "")
                        {
                            deviceStatus = deviceStatus + " and ";
                        }

                        deviceStatus = deviceStatus + "missing address";
                        FireDaliDeviceStateEvent(Torverex.Devices.Interfaces.Dali.DaliDeviceWarningStateEventArgs.DeviceStateWarningType.AddressMissing, e.DeviceId, LineId, e.ProtocolType, e.ShortAddress);
                    }

                    if ((status & 0x80) != 0)
                    {
                        _logBook.InfoFormat(devLogText + "has Power Cycle Seen");
                        if (deviceStatus != "")
                        {
                            deviceStatus = deviceStatus + " and ";
                        }

                        deviceStatus = deviceStatus + "Power Cycle Seen";
                        FireDaliDeviceStateEvent(Torverex.Devices.Interfaces.Dali.DaliDeviceInfoStateEventArgs.DeviceStateConnectionType.PowerCycleSeen, e.DeviceId, LineId, e.ProtocolType, e.ShortAddress);
                    }

                    if (deviceStatus == "")
                    {
                        _logBook.InfoFormat(devLogText + "status is O.K.");
                        deviceStatus = deviceStatus + "O.K.";
                    }
                }

                if (device != null && deviceStatus.Length > 0)
                {
                    if (this._deviceManager.GetManagedDevice(device)?.LiveDevice is ILiveDaliDevice liveDevice)
                    {
                        liveDevice.DeviceStatus = deviceStatus;
                    }
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdTargetLevel)
            {
                if (e.ValueType != DaliDevicePropertyEventArgs.PropertyValueType.Byte)
                {
                    return;
                }

                ILiveDaliBallast liveBallast = this.GetLiveDaliBallastByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress);
                if (liveBallast != null)
                {
                    // The arc level byte is turned into percent with the ballast's current dimming
                    // curve, so the result depends on the curve value stored before.
                    liveBallast.SetBallastTargetLevel(DaliGeneric.ConvertArcByteToPercent(liveBallast.DimmingCurve, (byte)e.Value, false));
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdValuesInitialized)
            {
                // Only values of 1 or more mark the virtual device as initialized; 0 leaves it as
                // it is. The value is unboxed as byte without a type check.
                if ((byte)e.Value >= 1)
                {
                    this._daliManager.SetVirtualDeviceValuesInitialized(e.DeviceId, true);
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdDt6SupportDimmingCurves && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
            {
                byte value = (byte)e.Value;
                ILiveDaliBallast liveBallast = this.GetLiveDaliBallastByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress);
                if (liveBallast != null)
                {
                    // Any non-zero byte counts as supported.
                    liveBallast.SetDt6DimmingCurveSupport(value != 0);
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdDt8SupportColorTemperature)
            {
                // The DT8 support values are unboxed as byte without a value type check.
                byte value = (byte)e.Value;
                ILiveDaliBallast liveBallast = this.GetLiveDaliBallastByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress);
                if (liveBallast != null)
                {
                    liveBallast.SetDt8ColorTemperatureSupport(value != 0);
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdDt8SupportColorRgb)
            {
                byte value = (byte)e.Value;
                ILiveDaliBallast liveBallast = this.GetLiveDaliBallastByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress);
                if (liveBallast != null)
                {
                    liveBallast.SetDt8ColorRgbSupport(value != 0);
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdElectricPowerCurrent)
            {
                // Only matched devices are recorded, on channel 0 with the current time. The same
                // holds for luminance percent below.
                if (e.DeviceId != Guid.Empty)
                {
                    double value = (double)e.Value;
                    _dataCollector.PushSensorData(e.DeviceId, TorverexSensorType.Power, 0, _dateTimeProvider.Now, value);
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdLuminancePercentCurrent)
            {
                if (e.DeviceId != Guid.Empty)
                {
                    var value = (double)e.Value;
                    _dataCollector.PushSensorData(e.DeviceId, TorverexSensorType.Intensity, 0, _dateTimeProvider.Now, value);
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdMemberOfGroups)
            {
                if (e.ValueType != DaliDevicePropertyEventArgs.PropertyValueType.UInt)
                {
                    return;
                }

                // The UInt value is cast directly to the group membership type.
                DaliBallastMemberOfGroups groupMemberShip = (DaliBallastMemberOfGroups)e.Value;
                ILiveDaliBallast liveBallast = this.GetLiveDaliBallastByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress);
                if (liveBallast != null)
                {
                    liveBallast.SetIsMemberOfGroups(groupMemberShip);
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdFadeTime)
            {
                if (e.ValueType != DaliDevicePropertyEventArgs.PropertyValueType.Byte)
                {
                    return;
                }

                // The fade time and fade rate bytes are cast directly to their enum types.
                DaliBallastFadeTime value = (DaliBallastFadeTime)e.Value;
                ILiveDaliBallast liveBallast = this.GetLiveDaliBallastByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress);
                if (liveBallast != null)
                {
                    liveBallast.SetBallastFadeTime(value);
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdFadeRate)
            {
                if (e.ValueType != DaliDevicePropertyEventArgs.PropertyValueType.Byte)
                {
                    return;
                }

                DaliBallastFadeRate value = (DaliBallastFadeRate)e.Value;
                ILiveDaliBallast liveBallast = this.GetLiveDaliBallastByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress);
                if (liveBallast != null)
                {
                    liveBallast.SetBallastFadeRate(value);
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdMinLevel)
            {
                if (e.ValueType != DaliDevicePropertyEventArgs.PropertyValueType.Byte)
                {
                    return;
                }

                ILiveDaliBallast liveBallast = this.GetLiveDaliBallastByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress);
                if (liveBallast != null)
                {
                    liveBallast.SetBallastMinLevel(DaliGeneric.ConvertArcByteToPercent(liveBallast.DimmingCurve, (byte)e.Value, false));
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdMaxLevel)
            {
                if (e.ValueType != DaliDevicePropertyEventArgs.PropertyValueType.Byte)
                {
                    return;
                }

                ILiveDaliBallast liveBallast = this.GetLiveDaliBallastByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress);
                if (liveBallast != null)
                {
                    liveBallast.SetBallastMaxLevel(DaliGeneric.ConvertArcByteToPercent(liveBallast.DimmingCurve, (byte)e.Value, false));
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdPowerOnLevel)
            {
                if (e.ValueType != DaliDevicePropertyEventArgs.PropertyValueType.Byte)
                {
                    return;
                }

                ILiveDaliBallast liveBallast = this.GetLiveDaliBallastByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress);
                if (liveBallast != null)
                {
                    // Power-on and system-failure levels pass true as the last conversion
                    // argument; the other levels pass false.
                    liveBallast.SetBallastPowerOnLevel(DaliGeneric.ConvertArcByteToPercent(liveBallast.DimmingCurve, (byte)e.Value, true));
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdSystemFailureLevel)
            {
                if (e.ValueType != DaliDevicePropertyEventArgs.PropertyValueType.Byte)
                {
                    return;
                }

                ILiveDaliBallast liveBallast = this.GetLiveDaliBallastByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress);
                if (liveBallast != null)
                {
                    liveBallast.SetBallastSystemFailureLevel(DaliGeneric.ConvertArcByteToPercent(liveBallast.DimmingCurve, (byte)e.Value, true));
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdDt6DimmingCurve)
            {
                if (e.ValueType != DaliDevicePropertyEventArgs.PropertyValueType.Byte)
                {
                    return;
                }

                // The new curve is stored here and is used by later level conversions of this
                // ballast.
                DaliBallastDimmingCurveType value = (DaliBallastDimmingCurveType)e.Value;
                ILiveDaliBallast liveBallast = this.GetLiveDaliBallastByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress);
                if (liveBallast != null)
                {
                    liveBallast.SetBallastDimmingCurve(value);
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdDt8ColorTemperatureTc)
            {
                if (e.ValueType != DaliDevicePropertyEventArgs.PropertyValueType.UInt)
                {
                    return;
                }

                // Mirek to kelvin: 250 mirek is 4000 K.
                uint value = DaliGeneric.MirekToKelvin((uint)e.Value);
                ILiveDaliBallast liveBallast = this.GetLiveDaliBallastByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress);
                if (liveBallast != null)
                {
                    liveBallast.SetBallastTargetColorTemperatureKelvin((int)value);
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdDt8ColorTemperatureTcWarmest)
            {
                if (e.ValueType != DaliDevicePropertyEventArgs.PropertyValueType.UInt)
                {
                    return;
                }

                // The warmest setting, which has the highest mirek, becomes the minimum kelvin,
                // and the coolest becomes the maximum.
                uint value = DaliGeneric.MirekToKelvin((uint)e.Value);
                ILiveDaliBallast liveBallast = this.GetLiveDaliBallastByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress);
                if (liveBallast != null)
                {
                    liveBallast.SetBallastMinColorTemperatureKelvin((int)value);
                }
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdDt8ColorTemperatureTcCoolest)
            {
                if (e.ValueType != DaliDevicePropertyEventArgs.PropertyValueType.UInt)
                {
                    return;
                }

                uint value = DaliGeneric.MirekToKelvin((uint)e.Value);
                ILiveDaliBallast liveBallast = this.GetLiveDaliBallastByProtocolTypeAndShortAddress(e.ProtocolType, e.ShortAddress);
                if (liveBallast != null)
                {
                    liveBallast.SetBallastMaxColorTemperatureKelvin((int)value);
                }
            }
        }

        private void OnManagedENetInterfaceConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
        {
            if (e.NewValue)
            {
                _logBook.Debug($"ExternalDaliLine.OnManagedENetInterfaceConnectedChanged Connect:{e.NewValue} LineId:{this.LineEngine.Id}");
                // LineNo from 0 to 254 is passed as is; -1, or any value of 255 or more, becomes
                // 255. Example: LineNo 3 connects as 3, and -1 connects as 255.
                this.LineEngine.Connect(this.LineNo >= 0 && this.LineNo < 255 ? (byte)this.LineNo : (byte)255);
            }
            else
            {
                _logBook.Debug($"ExternalDaliLine.OnManagedENetInterfaceConnectedChanged Disconnect:{e.NewValue} LineId:{this.LineEngine.Id}");
                this.LineEngine.Disconnect();
            }
        }

        /// <summary>
        /// Returns null when there is no entry. The instance defaults to 255, the whole device.
        /// </summary>
        private ILiveDaliDevice GetLiveDaliDeviceByProtocolTypeAndShortAddress(DaliProtocolType protocolType, byte shortAddress, byte instanceNo = 255)
        {
            uint iKey = DaliDevicesEventArgs.ToDeviceAddressKey(protocolType, shortAddress, instanceNo);

            lock (this._deviceAccess)
            {
                if (this._liveDeviceDict.TryGetValue(iKey, out ILiveDaliDevice dev))
                {
                    return dev;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the entry is missing or is not a ballast.
        /// </summary>
        private ILiveDaliBallast GetLiveDaliBallastByProtocolTypeAndShortAddress(DaliProtocolType protocolType, byte shortAddress, byte instanceNo = 255)
        {
            uint iKey = DaliDevicesEventArgs.ToDeviceAddressKey(protocolType, shortAddress, instanceNo);
            lock (this._deviceAccess)
            {
                if (this._liveDeviceDict.TryGetValue(iKey, out ILiveDaliDevice dev))
                {
                    if (dev is ILiveDaliBallast)
                    {
                        return (ILiveDaliBallast)dev;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the entry is missing or is not an input. Callers cast the result
        /// further to the interface they need.
        /// </summary>
        private ILiveDaliInput GetLiveDaliInputByProtocolTypeAndShortAddress(DaliProtocolType protocolType, byte shortAddress, byte instanceNo = 255)
        {
            uint iKey = DaliDevicesEventArgs.ToDeviceAddressKey(protocolType, shortAddress, instanceNo);
            lock (this._deviceAccess)
            {
                if (this._liveDeviceDict.TryGetValue(iKey, out ILiveDaliDevice dev))
                {
                    if (dev is ILiveDaliInput)
                    {
                        return (ILiveDaliInput)dev;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Appends the engine pairs for one attribute, chosen by system device type and attribute
        /// identifier; unknown combinations add nothing. It runs once per attribute for a full
        /// rebuild and once for a single change, so branches that build a combined value replace
        /// any earlier pair with the same key instead of adding another.
        /// </summary>
        private static void CreateConfigParamsFromSystemDeviceAttribute(DaliManager daliManager, ISystemDevice systemDevice, IAttributeAccessorBase attribute, byte instanceNo, ref List<DaliKeyValuePair> configParams)
        {
            if (systemDevice == null || attribute == null)
            {
                return;
            }

            if (systemDevice.Type == DaliBallastType.DaliBallast)
            {
                if (attribute.Descriptor.Identifier == DaliBallastType.AttributeDimmingCurve.Identifier)
                {
                    // A dimming curve change also turns the DT6 extension on.
                    configParams.Add(new DaliKeyValuePair("Dt6ExtensionEnabled", true));
                    configParams.Add(new DaliKeyValuePair("Dt6DimmingCurve", (byte)attribute.GetValue()));
                }
                else if (attribute.Descriptor.Identifier == DaliBallastType.AttributeFadeRate.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("FadeRate", (byte)attribute.GetValue()));
                }
                else if (attribute.Descriptor.Identifier == DaliBallastType.AttributeFadeTime.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("FadeTime", (byte)attribute.GetValue()));
                }
                else if (attribute.Descriptor.Identifier == DaliBallastType.AttributeMinLevel.Identifier)
                {
                    // The four levels are sent as double percent values. The engine side converts
                    // them.
                    configParams.Add(new DaliKeyValuePair("MinLevel", (double)attribute.GetValue()));
                }
                else if (attribute.Descriptor.Identifier == DaliBallastType.AttributeMaxLevel.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("MaxLevel", (double)attribute.GetValue()));
                }
                else if (attribute.Descriptor.Identifier == DaliBallastType.AttributeSystemFailureLevel.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("SystemFailureLevel", (double)attribute.GetValue()));
                }
                else if (attribute.Descriptor.Identifier == DaliBallastType.AttributePowerOnLevel.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("PowerOnLevel", (double)attribute.GetValue()));
                }
                else if (attribute.Descriptor.Identifier == DaliBallastType.AttributeSceneDefinition.Identifier)
                {
                    // Sixteen scenes, Scene0 to Scene15, are sent as their levels, and nothing is
                    // sent when SceneValues is null. The colour per scene follows the ballast's
                    // colour attribute; a scene with a negative level gets the all-ones value
                    // (ushort.MaxValue for colour temperature, uint.MaxValue for RGB and RGBW).
                    DaliDeviceSceneDefinition sceneDef = (DaliDeviceSceneDefinition)attribute.GetValue();
                    if (sceneDef.SceneValues != null)
                    {
                        for (int i = 0; i < 16; i++)
                        {
                            string key = "Scene" + i;
                            configParams.Add(new DaliKeyValuePair(key, sceneDef.SceneValues[i]));
                        }

                        IAttributeAccessor<DaliBallastColor> colorMode = systemDevice.GetAttribute(DaliBallastType.AttributeColorType);
                        if (colorMode != null)
                        {
                            switch (colorMode.Value)
                            {
                                case DaliBallastColor.Dt8ColorTemperature:
                                    for (int i = 0; i < 16; i++)
                                    {
                                        string key = "Dt8ColorTcScene" + i;
                                        // Kelvin to mirek: 4000 K becomes 250.
                                        uint mirek = sceneDef.SceneValues[i] < 0 ? ushort.MaxValue : DaliGeneric.KelvinToMirek(sceneDef.SceneTemperatures[i]);
                                        configParams.Add(new DaliKeyValuePair(key, mirek));
                                    }

                                    break;
                                case DaliBallastColor.Dt8ColorRgb:
                                    for (int i = 0; i < 16; i++)
                                    {
                                        // RGB and RGBW scenes both use the Dt8ColorRgbwScene key
                                        // prefix.
                                        string key = "Dt8ColorRgbwScene" + i;
                                        uint color = uint.MaxValue;
                                        if (sceneDef.SceneValues[i] >= 0)
                                        {
                                            color = DaliGeneric.HslPercentToRgb(sceneDef.SceneHues[i], sceneDef.SceneSaturations[i], sceneDef.SceneValues[i]);
                                        }

                                        configParams.Add(new DaliKeyValuePair(key, color));
                                    }

                                    break;
                                case DaliBallastColor.Dt8ColorRgbw:
                                    for (int i = 0; i < 16; i++)
                                    {
                                        string key = "Dt8ColorRgbwScene" + i;
                                        uint color = uint.MaxValue;
                                        if (sceneDef.SceneValues[i] >= 0)
                                        {
                                            double red, green, blue, white;
                                            // Hue is scaled from degrees to 0 to 1, and saturation
                                            // and level from percent. The white channel from
                                            // HslToRgbw is then replaced by 1 minus saturation,
                                            // limited to 0 to 1: saturation 40 gives white 0.6.
                                            DaliGeneric.HslToRgbw(sceneDef.SceneHues[i] / 360d, sceneDef.SceneSaturations[i] / 100d, sceneDef.SceneValues[i] / 100d, out red, out green, out blue, out white);
                                            white = DaliGeneric.CorrectValueByMinMax(1 - sceneDef.SceneSaturations[i] / 100d, 0, 1);
                                            // Each channel is multiplied by 255 and divided by
                                            // 1.0000001 before the byte cast, which truncates: 0.6
                                            // gives 152, and 1.0 gives 254.
                                            color = DaliGeneric.RgbwToUInt((byte)(red * 255d / 1.0000001d), (byte)(green * 255d / 1.0000001d), (byte)(blue * 255d / 1.0000001d), (byte)(white * 255d / 1.0000001d));
                                        }

                                        configParams.Add(new DaliKeyValuePair(key, color));
                                    }

                                    break;
                            }
                        }
                    }
                }
                else if (attribute.Descriptor.Identifier == DaliBallastType.AttributeElectricPowerLightOff.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.PropIdElectricPowerLightOff, (double)attribute.GetValue()));
                }
                else if (attribute.Descriptor.Identifier == DaliBallastType.AttributeElectricPowerMin.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.PropIdElectricPowerMin, (double)attribute.GetValue()));
                }
                else if (attribute.Descriptor.Identifier == DaliBallastType.AttributeElectricPowerMax.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.PropIdElectricPowerMax, (double)attribute.GetValue()));
                }
                else if (attribute.Descriptor.Identifier == DaliBallastType.AttributeColorType.Identifier)
                {
                    // default0E2 stays true for every colour type other than colour temperature
                    // (the RGBW 777 modes of the older colour types exist no more). In that case
                    // the DT8 extension is turned off.
                    bool default0E2 = true;
                    // The value is read once as DaliBallastColorType for this test and again as
                    // DaliBallastColor for the conversion below.
                    if ((DaliBallastColorType)attribute.GetValue() == DaliBallastColorType.Dt8ColorTemperature)
                    {
                        configParams.Add(new DaliKeyValuePair("Dt8ExtensionEnabled", true));
                        // DT8 colour type 1: colour temperature Tc.
                        configParams.Add(new DaliKeyValuePair("Dt8InitColorType", (byte)1));
                        default0E2 = false;
                    }

                    if (default0E2)
                    {
                        configParams.Add(new DaliKeyValuePair("Dt8ExtensionEnabled", false));
                    }

                    Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model.DaliBallastColorType daliBallastColorType = DaliBallastColorConvert.ConvertToDaliBallastColorType((DaliBallastColor)attribute.GetValue());
                    configParams.Add(new DaliKeyValuePair("BallastColorType", (byte)daliBallastColorType));
                    // The manager's virtual device also gets the converted colour type.
                    daliManager.UpdateVirtualDeviceColorType(systemDevice.ID, daliBallastColorType, true);
                }
                else if (attribute.Descriptor.Identifier == DaliBallastType.AttributeColorTemperatureMin.Identifier)
                {
                    // The kelvin bounds are sent as uint values without scaling.
                    configParams.Add(new DaliKeyValuePair("TemperatureKelvinMin", Convert.ToUInt32(attribute.GetValue())));
                }
                else if (attribute.Descriptor.Identifier == DaliBallastType.AttributeColorTemperatureMax.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("TemperatureKelvinMax", Convert.ToUInt32(attribute.GetValue())));
                }
            }
            else if (systemDevice.Type == DaliOsmInputTypes.DaliButton)
            {
                if (attribute.Descriptor.Identifier == DaliOsmInputTypes.AttributeInpIsPlugAndPlay.Identifier)
                {
                    // The SYROVIO boolean options are sent as byte 1 or 0.
                    configParams.Add(new DaliKeyValuePair("IsPlugAndPlay", (bool)attribute.GetValue() ? (byte)1 : (byte)0));
                }
                else if (attribute.Descriptor.Identifier == DaliOsmInputTypes.AttributeBtnShortPress.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("BtnShortPress", (bool)attribute.GetValue() ? (byte)1 : (byte)0));
                }
                else if (attribute.Descriptor.Identifier == DaliOsmInputTypes.AttributeBtnLongPress.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("BtnLongPress", (bool)attribute.GetValue() ? (byte)1 : (byte)0));
                }
                else if (attribute.Descriptor.Identifier == DaliOsmInputTypes.AttributeBtnDoublePress.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("BtnDoublePress", (bool)attribute.GetValue() ? (byte)1 : (byte)0));
                }
                else if (attribute.Descriptor.Identifier == DaliOsmInputTypes.AttributeBtnSwitch.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("BtnSwitch", (bool)attribute.GetValue() ? (byte)1 : (byte)0));
                }
            }
            else if (systemDevice.Type == DaliOsmInputTypes.DaliPir)
            {
                if (attribute.Descriptor.Identifier == DaliOsmInputTypes.AttributeInpIsPlugAndPlay.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("IsPlugAndPlay", (bool)attribute.GetValue() ? (byte)1 : (byte)0));
                }
                else if (attribute.Descriptor.Identifier == DaliOsmInputTypes.AttributePirBlockTimeMin.Identifier)
                {
                    // The PIR block times are sent as bytes.
                    configParams.Add(new DaliKeyValuePair("PirBlockTimeMin", Convert.ToByte(attribute.GetValue())));
                }
                else if (attribute.Descriptor.Identifier == DaliOsmInputTypes.AttributePirBlockTimeMax.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("PirBlockTimeMax", Convert.ToByte(attribute.GetValue())));
                }
            }
            else if (systemDevice.Type == DaliOsmInputTypes.DaliLightSensor)
            {
                if (attribute.Descriptor.Identifier == DaliOsmInputTypes.AttributeInpIsPlugAndPlay.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("IsPlugAndPlay", (bool)attribute.GetValue() ? (byte)1 : (byte)0));
                }
                else if (attribute.Descriptor.Identifier == DaliOsmInputTypes.AttributeLsLuxMin.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("LsLuxMin", Convert.ToInt32(attribute.GetValue())));
                }
                else if (attribute.Descriptor.Identifier == DaliOsmInputTypes.AttributeLsLuxMax.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("LsLuxMax", Convert.ToInt32(attribute.GetValue())));
                }
                else if (attribute.Descriptor.Identifier == DaliOsmInputTypes.AttributeLsDelta.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("LsDelta", Convert.ToByte(attribute.GetValue())));
                }
                else if (attribute.Descriptor.Identifier == DaliOsmInputTypes.AttributeLsSendTimeMin.Identifier)
                {
                    // LsSendTimeMin is the only one of these values sent as a double; the others
                    // are int or byte.
                    configParams.Add(new DaliKeyValuePair("LsSendTimeMin", Convert.ToDouble(attribute.GetValue())));
                }
                else if (attribute.Descriptor.Identifier == DaliOsmInputTypes.AttributeLsSendTimeMax.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("LsSendTimeMax", Convert.ToByte(attribute.GetValue())));
                }

                // Checked as a separate if after the chain above, so it is tested for every light
                // sensor attribute.
                if (attribute.Descriptor.Identifier == DaliOsmInputTypes.AttributeLsHighResolution.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair("LsHighResolution", (bool)attribute.GetValue() ? (byte)1 : (byte)0));
                }
            }
            else if (systemDevice.Type == DaliStdInputTypes.DaliStdInputDevice)
            {
                if (attribute.Descriptor.Identifier == DaliStdInputDeviceType.AttributeMemoryBanks.Identifier)
                {
                    // The memory bank value is passed without conversion.
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.PropIdMemoryBanks, attribute.GetValue()));
                }
            }
            else if (systemDevice.Type == DaliStdInputTypes.DaliStdInputGeneric)
            {
                if (attribute.Descriptor.Identifier == DaliStdInputGenericType.AttributeValuePollRateInSeconds.Identifier)
                {
                    // Keys for DALI-2 inputs combine the instance number with the base property
                    // id, which the read side matches again through BasePropertyId. Seconds become
                    // milliseconds: 5 becomes 5000, with the attribute unboxed as uint.
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceValuePollRateInMs), (uint)attribute.GetValue() * 1000));
                }
                else if (attribute.Descriptor.Identifier == DaliStdInputGenericType.AttributeEventFilter.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceEventFilter), attribute.GetValue()));
                }
                else if (attribute.Descriptor.Identifier == DaliStdInputGenericType.AttributeEventPriority.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceEventPriority), attribute.GetValue()));
                }
            }
            else if (systemDevice.Type == DaliStdInputTypes.DaliStdInputLightSensor)
            {
                if (attribute.Descriptor.Identifier == DaliStdInputLightSensorType.AttributeHysteresis.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceLsHysteresis), attribute.GetValue()));
                }
                else if (attribute.Descriptor.Identifier == DaliStdInputLightSensorType.AttributeHysteresisMin.Identifier)
                {
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceLsHysteresisMin), attribute.GetValue()));
                }
                else if (attribute.Descriptor.Identifier == DaliStdInputLightSensorType.AttributeReportTimer.Identifier)
                {
                    // The report timer is sent unscaled and limited to 0 to 255 by
                    // DaliGeneric.Limit.
                    byte value = Convert.ToByte(DaliGeneric.Limit(0, 255, Convert.ToDouble(attribute.GetValue())));
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceLsReportTimer), value));
                }
                else if (attribute.Descriptor.Identifier == DaliStdInputLightSensorType.AttributeDeadtimeTimer.Identifier)
                {
                    // Steps of 0.05: 1.0 becomes 20, and 20 would become 400, which is limited to
                    // 255.
                    byte value = Convert.ToByte(DaliGeneric.Limit(0, 255, (double)attribute.GetValue() / 0.05));
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceLsDeadtimeTimer), value));
                }
            }
            else if (systemDevice.Type == DaliStdInputTypes.DaliStdInputAbsolute)
            {
                if (attribute.Descriptor.Identifier == DaliStdInputAbsoluteType.AttributeReportTimer.Identifier)
                {
                    byte value = Convert.ToByte(DaliGeneric.Limit(0, 255, (double)attribute.GetValue()));
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceAbReportTimer), value));
                }
                else if (attribute.Descriptor.Identifier == DaliStdInputAbsoluteType.AttributeDeadtimeTimer.Identifier)
                {
                    // Multiplying by 1000 and dividing by 50 equals dividing by 0.05: 1.0 becomes
                    // 20.
                    byte value = Convert.ToByte(DaliGeneric.Limit(0, 255, (double)attribute.GetValue() * 1000 / 50));
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceAbDeadtimeTimer), value));
                }
            }
            else if (systemDevice.Type == DaliStdInputTypes.DaliStdInputOccupancySensor)
            {
                if (attribute.Descriptor.Identifier == DaliStdInputOccupancySensorType.AttributeHoldTimer.Identifier)
                {
                    // Multiplying by 10 and dividing by 100 is a division by 10: 300 becomes 30,
                    // which the read side multiplies back to 300.
                    byte value = Convert.ToByte(DaliGeneric.Limit(0, 255, (double)attribute.GetValue() * 10 / 100));
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceOsHoldTimer), value));
                }
                else if (attribute.Descriptor.Identifier == DaliStdInputOccupancySensorType.AttributeReportTimer.Identifier)
                {
                    byte value = Convert.ToByte(DaliGeneric.Limit(0, 255, (double)attribute.GetValue()));
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceOsReportTimer), value));
                }
                else if (attribute.Descriptor.Identifier == DaliStdInputOccupancySensorType.AttributeDeadtimeTimer.Identifier)
                {
                    byte value = Convert.ToByte(DaliGeneric.Limit(0, 255, (double)attribute.GetValue() * 1000 / 50));
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceOsDeadtimeTimer), value));
                }
                else if (attribute.Descriptor.Identifier == DaliStdInputOccupancySensorType.AttributeEnableOccupiedEvent.Identifier ||
                         attribute.Descriptor.Identifier == DaliStdInputOccupancySensorType.AttributeEnableVacantEvent.Identifier || attribute.Descriptor.Identifier == DaliStdInputOccupancySensorType.AttributeEnableRepeatEvent.Identifier ||
                         attribute.Descriptor.Identifier == DaliStdInputOccupancySensorType.AttributeEnableMovementEvent.Identifier || attribute.Descriptor.Identifier == DaliStdInputOccupancySensorType.AttributeEnableNoMovementEvent.Identifier)
                {
                    // Rebuilt from all five current enable values, whichever one changed, with
                    // weights 1, 2, 4, 8 and 16. Example: occupied plus movement gives 1 + 8 = 9.
                    // Any earlier pair with the same key is removed, so a full rebuild ends with
                    // exactly one filter pair.
                    uint flags = (uint)(((systemDevice.GetAttributeValue(DaliStdInputOccupancySensorType.AttributeEnableOccupiedEvent) ? 1 : 0) + (systemDevice.GetAttributeValue(DaliStdInputOccupancySensorType.AttributeEnableVacantEvent) ? 2 : 0) + (systemDevice.GetAttributeValue(DaliStdInputOccupancySensorType.AttributeEnableRepeatEvent) ? 4 : 0) + (systemDevice.GetAttributeValue(DaliStdInputOccupancySensorType.AttributeEnableMovementEvent) ? 8 : 0) + (systemDevice.GetAttributeValue(DaliStdInputOccupancySensorType.AttributeEnableNoMovementEvent) ? 16 : 0)));
                    DaliKeyValuePair configParam2 = new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceEventFilter), flags);
                    for (int filter = 0; filter < configParams.Count; filter++)
                    {
                        DaliKeyValuePair cpf = configParams[filter];
                        if (cpf.Key == configParam2.Key)
                        {
                            configParams.RemoveAt(filter);
                            break;
                        }
                    }

                    configParams.Add(configParam2);
                }
            }
            else if (systemDevice.Type == DaliStdInputTypes.DaliStdInputPushButton)
            {
                if (attribute.Descriptor.Identifier == DaliStdInputPushButtonType.AttributeShortTimer.Identifier)
                {
                    // Limited to 0 to 5100 and sent twice: as the target, and as a byte in steps
                    // of 20. Example: 1000 gives 50, and 5100 gives 255.
                    uint Value = Convert.ToUInt32(DaliGeneric.Limit<double>(0, 5100, (uint)attribute.GetValue()));
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstancePbShortTimerTarget), Value));
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstancePbShortTimer), Convert.ToByte(Value / 20)));
                }

                if (attribute.Descriptor.Identifier == DaliStdInputPushButtonType.AttributeDoubleTimer.Identifier)
                {
                    // Limited to 0 to 2000, so the byte is at most 100. Integer division
                    // truncates: 450 gives 22.
                    uint Value = Convert.ToUInt32(DaliGeneric.Limit<double>(0, 2000, (uint)attribute.GetValue()));

                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstancePbDoubleTimerTarget), Value));
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstancePbDoubleTimer), Convert.ToByte(Value / 20)));
                }

                if (attribute.Descriptor.Identifier == DaliStdInputPushButtonType.AttributeRepeatTimer.Identifier)
                {
                    // The uint division by 20 happens before the limit: 150 gives 7, which the
                    // read side turns back into 140.
                    byte Value = Convert.ToByte(DaliGeneric.Limit<double>(0, 255, (uint)attribute.GetValue() / 20));
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstancePbRepeatTimer), Value));
                }

                if (attribute.Descriptor.Identifier == DaliStdInputPushButtonType.AttributeStuckTimer.Identifier)
                {
                    // The stuck timer is sent unscaled, limited to 0 to 255.
                    byte value = Convert.ToByte(DaliGeneric.Limit(0u, 255u, (uint)attribute.GetValue()));
                    configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstancePbStuckTimer), value));
                }
                else if (attribute.Descriptor.Identifier == DaliStdInputPushButtonType.AttributeEnableButtonReleasedEvent.Identifier ||
                         attribute.Descriptor.Identifier == DaliStdInputPushButtonType.AttributeEnableButtonPressedEvent.Identifier || attribute.Descriptor.Identifier == DaliStdInputPushButtonType.AttributeEnableShortPressEvent.Identifier ||
                         attribute.Descriptor.Identifier == DaliStdInputPushButtonType.AttributeEnableDoublePressEvent.Identifier || attribute.Descriptor.Identifier == DaliStdInputPushButtonType.AttributeEnableLongPressStartEvent.Identifier ||
                         attribute.Descriptor.Identifier == DaliStdInputPushButtonType.AttributeEnableLongPressRepeatEvent.Identifier || attribute.Descriptor.Identifier == DaliStdInputPushButtonType.AttributeEnableLongPressStopEvent.Identifier ||
                         attribute.Descriptor.Identifier == DaliStdInputPushButtonType.AttributeEnableButtonStuckFreeEvent.Identifier)
                {
                    // Weights 1 to 128 for released, pressed, short, double, long-press start,
                    // repeat, stop and stuck-free. Example: pressed plus long-press start gives 2
                    // + 16 = 18. As with the occupancy sensor, any earlier filter pair is
                    // replaced.
                    uint flags = (uint)(((systemDevice.GetAttributeValue(DaliStdInputPushButtonType.AttributeEnableButtonReleasedEvent) ? 1 : 0) + (systemDevice.GetAttributeValue(DaliStdInputPushButtonType.AttributeEnableButtonPressedEvent) ? 2 : 0) + (systemDevice.GetAttributeValue(DaliStdInputPushButtonType.AttributeEnableShortPressEvent) ? 4 : 0) + (systemDevice.GetAttributeValue(DaliStdInputPushButtonType.AttributeEnableDoublePressEvent) ? 8 : 0) + (systemDevice.GetAttributeValue(DaliStdInputPushButtonType.AttributeEnableLongPressStartEvent) ? 16 : 0) + (systemDevice.GetAttributeValue(DaliStdInputPushButtonType.AttributeEnableLongPressRepeatEvent) ? 32 : 0) + (systemDevice.GetAttributeValue(DaliStdInputPushButtonType.AttributeEnableLongPressStopEvent) ? 64 : 0) + (systemDevice.GetAttributeValue(DaliStdInputPushButtonType.AttributeEnableButtonStuckFreeEvent) ? 128 : 0)));
                    DaliKeyValuePair configParam2 = new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceEventFilter), flags);
                    for (int filter = 0; filter < configParams.Count; filter++)
                    {
                        DaliKeyValuePair cpf = configParams[filter];
                        if (cpf.Key == configParam2.Key)
                        {
                            configParams.RemoveAt(filter);
                            break;
                        }
                    }

                    configParams.Add(configParam2);
                }
            }
        }

        /// <summary>
        /// Reads the address from the first attribute of the first bus interface. If that is not a
        /// DaliDeviceAddress, protocol None with short address 255 and instance 255 stay. The
        /// device type comes from the system device type, and Undefined when none matches.
        /// </summary>
        private static void CreateConfigParamAddressFromSystemDevice(ISystemDevice sysDevice, out DaliProtocolType protocolType, out byte shortAddress, out DaliDeviceType deviceType, out byte instanceNo, out Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> instances)
        {
            protocolType = DaliProtocolType.None;
            shortAddress = 255;
            instanceNo = 255;
            instances = new Dictionary<byte, Tuple<DaliInputInstanceType, Guid>>();

            if (sysDevice.BusInterfaces?[0].Attributes?[0].GetValue() is DaliDeviceAddress addr)
            {
                protocolType = addr.ProtocolType;
                shortAddress = addr.ShortAddress;
                instanceNo = addr.InstanceNo;
            }

            if (sysDevice.Type == DaliBallastType.DaliBallast)
            {
                deviceType = DaliDeviceType.StdBallast;
            }
            else if (sysDevice.Type == DaliOsmInputTypes.DaliLightSensor)
            {
                deviceType = DaliDeviceType.OsmLightSensorInput;
            }
            else if (sysDevice.Type == DaliOsmInputTypes.DaliButton)
            {
                deviceType = DaliDeviceType.OsmButtonSwitchInput;
            }
            else if (sysDevice.Type == DaliOsmInputTypes.DaliPir)
            {
                deviceType = DaliDeviceType.OsmMotionDetectorInput;
            }
            else if (sysDevice.Type == DaliStdInputTypes.DaliStdInputDevice)
            {
                deviceType = DaliDeviceType.StdInput;
            }
            else if (sysDevice.Type == DaliStdInputTypes.DaliStdInputGeneric)
            {
                deviceType = DaliDeviceType.StdInputGeneric;
                // Only DALI-2 input instances fill the instances map, keyed by instance number; it
                // stays empty for ballasts and SYROVIO inputs. Without an address the key is 255.
                instances[instanceNo] = new Tuple<DaliInputInstanceType, Guid>(DaliInputInstanceType.Generic, sysDevice.ID);
            }
            else if (sysDevice.Type == DaliStdInputTypes.DaliStdInputPushButton)
            {
                deviceType = DaliDeviceType.StdInputPushButton;
                instances[instanceNo] = new Tuple<DaliInputInstanceType, Guid>(DaliInputInstanceType.PushButton, sysDevice.ID);
            }
            else if (sysDevice.Type == DaliStdInputTypes.DaliStdInputAbsolute)
            {
                deviceType = DaliDeviceType.StdInputAbsoluteInput;
                instances[instanceNo] = new Tuple<DaliInputInstanceType, Guid>(DaliInputInstanceType.AbsoluteInput, sysDevice.ID);
            }
            else if (sysDevice.Type == DaliStdInputTypes.DaliStdInputOccupancySensor)
            {
                deviceType = DaliDeviceType.StdInputOccupancySensor;
                instances[instanceNo] = new Tuple<DaliInputInstanceType, Guid>(DaliInputInstanceType.OccupancySensor, sysDevice.ID);
            }
            else if (sysDevice.Type == DaliStdInputTypes.DaliStdInputLightSensor)
            {
                deviceType = DaliDeviceType.StdInputLightSensor;
                instances[instanceNo] = new Tuple<DaliInputInstanceType, Guid>(DaliInputInstanceType.LightSensor, sysDevice.ID);
            }
            else
            {
                deviceType = DaliDeviceType.Undefined;
            }
        }

        /// <summary>
        /// The instance-id pair comes first and only for DALI-2 input devices with a real instance
        /// number. It carries the system device id, and the pairs of all attributes follow.
        /// </summary>
        private static List<DaliKeyValuePair> CreateConfigParamsFromSystemDevice(DaliManager daliManager, ISystemDevice sysDevice, out DaliProtocolType protocolType, out byte shortAddress, out byte instanceNo, out DaliDeviceType deviceType, out Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> instances)
        {
            CreateConfigParamAddressFromSystemDevice(sysDevice, out protocolType, out shortAddress, out deviceType, out instanceNo, out instances);

            List<DaliKeyValuePair> configParams = new List<DaliKeyValuePair>();
            if (instanceNo != 255 && DaliStdInputTypes.IsDaliStdInputDevice(sysDevice))
            {
                configParams.Add(new DaliKeyValuePair(Torverex.Dali.DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, Torverex.Dali.DaliDevicePropertyIds.PropIdInpInstanceId), sysDevice.ID));
            }

            foreach (IAttributeAccessorBase attribute in sysDevice.Attributes)
            {
                CreateConfigParamsFromSystemDeviceAttribute(daliManager, sysDevice, attribute, instanceNo, ref configParams);
            }

            return configParams;
        }

        /// <summary>
        /// The three overloads differ only in the class of the state argument, and all of them
        /// address the whole device with instance 255.
        /// </summary>
        private void FireDaliDeviceStateEvent(Torverex.Devices.Interfaces.Dali.DaliDeviceInfoStateEventArgs.DeviceStateConnectionType state, Guid deviceId, Guid lineEngineId, DaliProtocolType protocolType, byte shortAddress)
        {
            OnDeviceStateChanged(new Torverex.Devices.Interfaces.Dali.DaliDeviceInfoStateEventArgs(state, deviceId, new DaliDeviceAddress(lineEngineId, protocolType, shortAddress, 255)));
        }

        private void FireDaliDeviceStateEvent(Torverex.Devices.Interfaces.Dali.DaliDeviceErrorStateEventArgs.DeviceStateErrorType state, Guid deviceId, Guid lineEngineId, DaliProtocolType protocolType, byte shortAddress)
        {
            OnDeviceStateChanged(new Torverex.Devices.Interfaces.Dali.DaliDeviceErrorStateEventArgs(state, deviceId, new DaliDeviceAddress(lineEngineId, protocolType, shortAddress, 255)));
        }

        private void FireDaliDeviceStateEvent(Torverex.Devices.Interfaces.Dali.DaliDeviceWarningStateEventArgs.DeviceStateWarningType state, Guid deviceId, Guid lineEngineId, DaliProtocolType protocolType, byte shortAddress)
        {
            OnDeviceStateChanged(new Torverex.Devices.Interfaces.Dali.DaliDeviceWarningStateEventArgs(state, deviceId, new DaliDeviceAddress(lineEngineId, protocolType, shortAddress, 255)));
        }
    }
}
