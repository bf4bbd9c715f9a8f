/*
 * Keeps the show's DALI setup in step with the live DALI line engines that a DaliManager owns.
 * There is one ExternalDaliLine per DALI line bus. AddDaliLine, UpdateDaliLines and RemoveDaliLine
 * create and drop lines, and repository interfaces are attached to lines by matching them to the
 * buses they are wired to. Event handlers mirror system devices, layout group names and ballast
 * channel groups into virtual devices and virtual groups. A lock-guarded counter and a two-minute
 * timer track mass device initialization and raise EndDaliModelInitialize once the count reaches
 * zero. Scan, addressing and matching commands are forwarded to lines, offline scenes are
 * previewed through the DALI engine, and a devices-simulator XML export can be written.
 */
using log4net;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Collections.Specialized;
using Torverex.Base.Collections;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Scripting;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Dali;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.DataCollection;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.Description;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Faders;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using EventArgs = System.EventArgs;
using Torverex.Scripting.Compatibility;


namespace SympholightCore.DaliSL
{
    /// <summary>
    /// Creates and owns the DaliManager and every ExternalDaliLine. The constructor subscribes to
    /// the injected models, repository and managers, so Dispose must be called to detach from them
    /// again.
    /// </summary>
    public class ExternalDaliManager : INotifyPropertyChanged, IExternalDaliManager
    {
        #region const fields
        /// <summary>
        /// Watchdog for mass initialization. When it elapses, the counter is forced to zero and
        /// EndDaliModelInitialize is raised, so the end event comes even if some devices never
        /// report back. System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
        /// the counter is guarded by a lock.
        /// </summary>
        private readonly System.Timers.Timer _waitingMassInitializingTimeout;

        /// <summary>
        /// Guards _waitingForMassInitializingDeviceCounter together with the timer start or stop
        /// that goes with each change; the end event is raised only after this lock is released.
        /// </summary>
        private readonly object _waitingForMassInitializingDeviceCounterLock = new object();

        private readonly ISystemModel _systemModel;

        private readonly LayoutModel _layoutModel;

        private readonly IDaliInterfaceRepository _daliInterfaceRepository;

        private readonly IDevicesManager _deviceManager;

        /// <summary>
        /// Created here rather than injected, so Dispose disposes it. It holds the line engines,
        /// virtual devices and virtual groups that the rest of the class talks to.
        /// </summary>
        private readonly Torverex.Dali.DaliManager _daliManager = new Torverex.Dali.DaliManager();

        private readonly ChannelGroupSpecsManager _channelGroupManager;

        private readonly DaliEngineModule _daliEngine;

        private readonly IShowFileManager _showFileManager;

        private readonly IDataCollector _dataCollector;

        private readonly IDateTimeProvider _dateTimeProvider;

        /// <summary>
        /// Lines keyed by the Id of their line engine. ExternalLines is a read-only view over this
        /// same dictionary, so additions and removals show there at once.
        /// </summary>
        private readonly Dictionary<Guid, ExternalDaliLine> _externalLines = new Dictionary<Guid, ExternalDaliLine>();

        /// <summary>
        /// Layout groups whose NameChanged event is currently subscribed. They are kept so that
        /// exactly these handlers can be detached later, even after the layouts themselves have
        /// changed.
        /// </summary>
        private readonly List<LayoutGroup> _lastRegisteredLayoutGroups = new List<LayoutGroup>();

        /// <summary>
        /// IDs of the devices currently in DaliDevices; AddDaliDevices uses them so the collection
        /// holds each device once, however often it is added.
        /// </summary>
        private readonly HashSet<Guid> _usedDaliSystemDeviceIds = new HashSet<Guid>();

        /// <summary>
        /// Holds 0 or more while initialization is pending, and -1 once EndDaliModelInitialize has
        /// been raised. Increments are refused at -1, so late device reports cannot reopen a
        /// finished cycle until ResetWaitingForMassInitializingDeviceCounter sets it back to 0.
        /// </summary>
        private int _waitingForMassInitializingDeviceCounter;

        /// <summary>
        /// Running numbers for unnamed devices in the simulator export; both are set back to 0 at
        /// the start of each export.
        /// </summary>
        private int BallastExportAutoNameNumber;

        private int InputExportAutoNameNumber;

        /// <summary>
        /// Flips on each level, fade or scene test command, so consecutive calls send the two
        /// different test values.
        /// </summary>
        private bool _isTestGroupSetArcLevelHigh;

        private static readonly ILog _logbook = LogManager.GetLogger("Log", "DALI");
        #endregion

        #region constructor destructor


        public ExternalDaliManager(ISystemModel systemModel, LayoutModel layoutModel, IDaliInterfaceRepository daliInterfaceRepository, IDevicesManager devicesManager, ChannelGroupSpecsManager channelGroupsManager, DaliEngineModule daliEngine, IShowFileManager showFileManager, IDataCollector dataCollector, IDateTimeProvider dateTimeProvider)
        {
            // The read-only wrapper is created once over _externalLines and reflects every later
            // change to it.
            ExternalLines = new ReadOnlyDictionary<Guid, ExternalDaliLine>(_externalLines);

            // Interval in milliseconds (two minutes). The timer is not started here, only by the
            // counter methods.
            _waitingMassInitializingTimeout = new System.Timers.Timer(120000);
            _waitingMassInitializingTimeout.Elapsed += HandleWaitingMassInitializingTimeoutElapsed;
            _waitingForMassInitializingDeviceCounter = 0;

            _systemModel = systemModel;
            _layoutModel = layoutModel;
            _showFileManager = showFileManager;
            _dataCollector = dataCollector;
            _daliInterfaceRepository = daliInterfaceRepository;
            _deviceManager = devicesManager;
            _channelGroupManager = channelGroupsManager;
            _daliEngine = daliEngine;
            _dateTimeProvider = dateTimeProvider;
            _isTestGroupSetArcLevelHigh = false;

            DoCreateDaliGroups = true;

            DoCreateDaliGroups = true;

            DaliDevices = new ObservableRangeCollection<ISystemDevice>();

            // Every subscription made here is removed again in Dispose. The handlers keep lines,
            // virtual devices and virtual groups in step with the models.
            _systemModel.AttributeChanged += OnSystemModelAttributeChanged;
            _layoutModel.LayoutGroupsListChanged += OnLayoutModelGroupListChanged;
            _daliManager.ManagerStateChanged += OnManagerStateChanged;
            _daliManager.VirtualGroupIsInitialized += OnVirtualGroupIsInitialized;
            _daliInterfaceRepository.InterfaceAdded += OnAddedDaliInterface;
            _daliInterfaceRepository.InterfaceRemoved += OnRemovedDaliInterface;
            _showFileManager.PrepareLoad += HandlePrepareLoad;
            _showFileManager.FinishLoad += HandleFinishLoad;

            _channelGroupManager.GroupCreated += GroupCreated;
            _channelGroupManager.GroupDeleted += GroupDeleted;
            _channelGroupManager.GroupChannelsChanged += GroupChanged;
        }

        public void Dispose()
        {
            // The timer handler is detached first, so the timer that Clear restarts below no
            // longer calls back into this object.
            _waitingMassInitializingTimeout.Elapsed -= HandleWaitingMassInitializingTimeoutElapsed;
            _daliInterfaceRepository.InterfaceAdded -= OnAddedDaliInterface;
            _daliInterfaceRepository.InterfaceRemoved -= OnRemovedDaliInterface;
            _channelGroupManager.GroupCreated -= GroupCreated;
            _channelGroupManager.GroupDeleted -= GroupDeleted;
            _channelGroupManager.GroupChannelsChanged -= GroupChanged;
            _daliManager.VirtualGroupIsInitialized -= OnVirtualGroupIsInitialized;
            _daliManager.ManagerStateChanged -= OnManagerStateChanged;
            _systemModel.AttributeChanged -= OnSystemModelAttributeChanged;
            _layoutModel.LayoutGroupsListChanged -= OnLayoutModelGroupListChanged;
            _showFileManager.PrepareLoad -= HandlePrepareLoad;
            _showFileManager.FinishLoad -= HandleFinishLoad;

            // Clear must run before the DaliManager is disposed, because it removes every line and
            // clears the manager through it.
            UnregisterLayoutModelGroupListChangedEvents();
            Clear();

            _daliManager.Dispose();
        }
        #endregion

        #region properties

        #region IExternalDaliManager
        /// <summary>
        /// Another name for DoCreateDaliGroups: both read and write the same flag. Turning it off
        /// raises BeginDaliModelInitialize. Setting the value it already has returns early, so the
        /// event is not repeated, and turning it on raises no event.
        /// </summary>
        public bool DoUpdateMemberInGroups
        {
            get => DoCreateDaliGroups;
            set
            {
                if (DoCreateDaliGroups == value)
                {
                    return;
                }

                DoCreateDaliGroups = value;

                if (!DoCreateDaliGroups)
                {
                    FireBeginDaliModelInitialize();
                }
            }
        }

        /// <summary>
        /// Also passed to the DaliManager with virtual device and group changes, and checked by
        /// Clear and CreateBallastsMemberOfGroups.
        /// </summary>
        public bool DoCreateDaliGroups { get; set; }

        /// <summary>
        /// Live data for <see cref="DaliDevices"/>
        /// </summary>
        public ObservableRangeCollection<ISystemDevice> DaliDevices { get; }
        #endregion

        #region SL
        internal ReadOnlyDictionary<Guid, ExternalDaliLine> ExternalLines { get; }
        #endregion
        #endregion

        #region events
        public event EventHandler<GroupMemberEventArgs> DaliGroupMemberChanged;
        public event EventHandler BeginDaliModelInitialize;
        public event EventHandler EndDaliModelInitialize;
        #endregion

        #region events SL
        public event EventHandler<Torverex.Devices.Interfaces.Dali.DaliDeviceStateEventArgs> DeviceStateChanged;
        internal event EventHandler<ExternalDaliLineEngineEventArgs> DaliLineAdded;
        internal event EventHandler<ExternalDaliLineEngineEventArgs> DaliLineRemoved;
        public event EventHandler<ExternalDaliManager.DaliManagerStateProgress> DaliManagerStateChanged;
        internal event EventHandler<Guid> VirtualGroupAllBallastsReady;
        public event EventHandler<Torverex.Devices.Interfaces.Dali.DaliLineEventArgs> DaliLineNameChanged;

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Export
        /// <summary>
        /// Builds the whole document in memory before writing it. The file is opened first
        /// (overwritten, since append is false) and then filled by one WriteLine. ShowId and SaveId
        /// are new GUIDs on every export, and Timestamp is the local date. An exception from the
        /// nested export methods, such as an unhandled ballast colour type, leaves the file empty.
        /// </summary>
        public void ExportDevicesSimulatorXmlFile(string fileName)
        {
            // The auto-name counters start again for each export, so unnamed devices are written
            // as Ballast#0, Ballast#1 and so on. Standard and Syrovio inputs share one counter,
            // Input#n.
            this.BallastExportAutoNameNumber = 0;
            this.InputExportAutoNameNumber = 0;
            using (StreamWriter streamWriter = new StreamWriter(fileName, false))
            {
                // Nesting is SymplDaliNodeDevice per node, then Line, then Ballast, Input or
                // SyrovioInput elements. Each level is indented by two more spaces than its
                // parent.
                var header = "<?xml version=\"1.0\"?>\n" +
                    "<DevicesSimulator xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Version=\"2\" " +
                    "ShowId=\"" + Guid.NewGuid().ToString() + "\" " +
                    "SaveId=\"" + Guid.NewGuid().ToString() + "\" " +
                    "Timestamp=\"" + DateTime.Now.ToString("yyyy-MM-dd") + "\" " +
                    "ServerIp=\"127.0.0.1\" ServerPort=\"1199\">\n" +
                    "  <Devices>\n" + this.ExportDevicesSimulatorInterfacesXml() +
                    "  </Devices>\n" +
                    "</DevicesSimulator>\n";

                streamWriter.WriteLine(header);
            }
        }

        /// <summary>
        /// Applied to every name taken from the model or from live devices. Auto names such as
        /// Ballast#3 are built from fixed text and a number and are written without it.
        /// </summary>
        public static string RemoveInvalidXmlChars(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";

            // & must be replaced first, or the & in the entities added after it would be escaped
            // again. Example: "A&B" becomes "A&amp;B". Null or empty input gives "".
            string result = value.Replace("&", "&amp;")
                .Replace("'", "&apos;")
                .Replace("\"", "&quot;")
                .Replace(">", "&gt;")
                .Replace("<", "&lt;");

            return result;
        }

        #endregion

        #region public methods

        #region IExternalDaliManager
        /// <summary>
        /// Guid.Empty sends the command to every line and skips null entries. Any other id reaches
        /// only that line, and an unknown id is ignored.
        /// </summary>
        public void ExecuteDeviceInstantCommand(Guid lineId, DaliInstantDeviceCommand command)
        {
            if (lineId == Guid.Empty)
            {
                foreach (var line in this.ExternalLines)
                {
                    line.Value?.ExecuteDeviceInstantCommand(command);
                }
            }
            else
            {
                ExternalDaliLine externalDaliLine;
                if (this.ExternalLines.TryGetValue(lineId, out externalDaliLine))
                {
                    externalDaliLine.ExecuteDeviceInstantCommand(command);
                }
            }
        }

        #endregion

        #region SL

        /// <summary>
        /// Counts one more device that must finish initializing. It is ignored once the counter is
        /// -1, so it only has an effect between a reset and the end event.
        /// </summary>
        public void IncWaitingForMassInitializingDeviceCounter()
        {
            lock (_waitingForMassInitializingDeviceCounterLock)
            {
                if (_waitingForMassInitializingDeviceCounter >= 0)
                {
                    _waitingForMassInitializingDeviceCounter++;
                    _waitingMassInitializingTimeout.Start();
                }
            }
        }

        /// <summary>
        /// Passed to each ExternalDaliLine in AddDaliLine and called when one of its devices
        /// finishes. Example: the counter goes from 2 to 1 and the timer keeps running; the next
        /// call takes it from 1 to 0, which sets it to -1, stops the timer and raises
        /// EndDaliModelInitialize. A call at -1 changes nothing and raises nothing, so the end
        /// event comes once per reset.
        /// </summary>
        public void DecWaitingForMassInitializingDeviceCounter()
        {
            var doFireEndDaliModelInitialize = false;
            lock (_waitingForMassInitializingDeviceCounterLock)
            {
                if (_waitingForMassInitializingDeviceCounter > 0)
                {
                    _waitingForMassInitializingDeviceCounter--;
                    _waitingMassInitializingTimeout.Start();
                }

                if (_waitingForMassInitializingDeviceCounter == 0)
                {
                    _waitingForMassInitializingDeviceCounter = -1;
                    _waitingMassInitializingTimeout.Stop();
                    doFireEndDaliModelInitialize = true;
                }
            }

            // The event is raised outside the lock, so subscribers never run while the lock is
            // held.
            if (doFireEndDaliModelInitialize)
            {
                FireEndDaliModelInitialize();
            }
        }

        /// <summary>
        /// Re-arms the initialization cycle by setting the counter back to 0 and running the
        /// watchdog timer. Clear and the timeout handler call it.
        /// </summary>
        public void ResetWaitingForMassInitializingDeviceCounter()
        {
            lock (_waitingForMassInitializingDeviceCounterLock)
            {
                _waitingForMassInitializingDeviceCounter = 0;
                _waitingMassInitializingTimeout.Start();
            }
        }

        /// <summary>
        /// Ends the cycle only if no device is pending, that is, when the counter is exactly 0.
        /// With pending devices, or after the end (-1), it does nothing.
        /// </summary>
        public void CheckWaitingForMassInitializingDeviceCounterForZero()
        {
            var doFireEndDaliModelInitialize = false;
            lock (_waitingForMassInitializingDeviceCounterLock)
            {
                if (_waitingForMassInitializingDeviceCounter == 0)
                {
                    _waitingForMassInitializingDeviceCounter = -1;
                    _waitingMassInitializingTimeout.Stop();
                    doFireEndDaliModelInitialize = true;
                }
            }

            if (doFireEndDaliModelInitialize)
            {
                FireEndDaliModelInitialize();
            }
        }

        /// <summary>
        /// Resets everything.
        /// </summary>
        public void Clear()
        {
            // The keys are copied first because RemoveDaliLine removes entries from _externalLines
            // while this loop runs.
            var externalLineIdsTmp = new List<Guid>(_externalLines.Keys);
            foreach (var lineId in externalLineIdsTmp)
            {
                RemoveDaliLine(lineId);
            }

            _externalLines.Clear();
            _daliManager.Clear();
            DaliDevices.Clear();
            _usedDaliSystemDeviceIds.Clear();

            // Restarts the initialization cycle. When nothing will report back, the check below
            // ends it at once; otherwise device reports or the two-minute timeout must end it.
            ResetWaitingForMassInitializingDeviceCounter();
            var numberOfDaliDevices = 0;
            // Counts the system-model devices that have a DALI device type; null entries are
            // skipped.
            for (var i = 0; i < _systemModel.Devices.Count; i++)
            {
                var systemDevice = _systemModel.Devices[i];
                if (systemDevice is null || !Torverex.Devices.Interfaces.Dali.DaliTypes.IsDaliDeviceType(systemDevice.Type))
                {
                    continue;
                }

                numberOfDaliDevices++;
            }

            // With groups enabled and no DALI devices in the model, EndDaliModelInitialize is
            // raised right away. With DoCreateDaliGroups false the cycle stays open for
            // HandleFinishLoad or the timeout to end.
            if (DoCreateDaliGroups && numberOfDaliDevices == 0)
            {
                CheckWaitingForMassInitializingDeviceCounterForZero();
            }

            // Layout group name handlers are detached, and Ready is reported even when no line was
            // removed.
            UnregisterLayoutModelGroupListChangedEvents();
            FireDaliManagerStateChanged(DaliManagerStateProgress.ManagerState.Ready);
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public ExternalDaliLine GetDaliLine(Guid id)
        {
            _externalLines.TryGetValue(id, out ExternalDaliLine line);
            return line;
        }

        /// <summary>
        /// Compares DisplayName exactly and case-sensitively. It returns the first match in
        /// dictionary order, or null if none matches; the values are copied to an array first.
        /// </summary>
        public ExternalDaliLine GetDaliLine(string identifier)
        {
            var externalDaliLines = this.ExternalLines.Values.ToArray();
            foreach (var externalDaliLine in externalDaliLines)
            {
                if (externalDaliLine != null && externalDaliLine.DisplayName == identifier)
                {
                    return externalDaliLine;
                }
            }

            return null;
        }

        /// <summary>
        /// This and the other single-line commands below follow one pattern: an unknown id does
        /// nothing, and a known id passes the call straight to its ExternalDaliLine.
        /// </summary>
        public void StartScanAtDaliLine(Guid id)
        {
            if (_externalLines.TryGetValue(id, out ExternalDaliLine line))
            {
                line.StartScan();
            }
        }

        public void StartScanAndDeleteMultipleAddressedAtDaliLine(Guid id)
        {
            if (_externalLines.TryGetValue(id, out ExternalDaliLine line))
            {
                line.StartScanAndDeleteMultipleAddressed();
            }
        }

        /// <summary>
        /// Every system device whose stored address names this line is unmatched before addressing
        /// starts. Nothing at all happens for an unknown line.
        /// </summary>
        public void StartAddressAllAtDaliLine(Guid lineId)
        {
            if (_externalLines.TryGetValue(lineId, out ExternalDaliLine line))
            {
                UnMatchAllDevicesByLine(lineId);
                line.StartAddressAll();
            }
        }

        public void StartAddressUnaddressedAtDaliLine(Guid id)
        {
            if (_externalLines.TryGetValue(id, out ExternalDaliLine line))
            {
                line.StartAddressUnaddressed();
            }
        }

        public void StopScanOrAddressingAtDaliLine(Guid id)
        {
            if (_externalLines.TryGetValue(id, out ExternalDaliLine line))
            {
                line.StopScanOrAddressing();
            }
        }

        /// <summary>
        /// Adds a range of system devices to <see cref="DaliDevices"/>.
        /// </summary>
        /// <param name="devices"></param>
        public void AddDaliDevices(ISystemDevice[] devices)
        {
            // First pass: every device, including ones already known, goes to the DaliManager as a
            // virtual device with its stored line, protocol, short address and colour type.
            foreach (var device in devices)
            {
                DaliDeviceAddress address = device.FindSoleInterface(DaliLineInputBusInterface.Type).GetAttributeValue(DaliLineInputBusInterface.AttributeDeviceAddress);
                // Devices without a colour type attribute are treated as Intensity.
                DaliBallastColor color = device.FindAttribute(DaliBallastType.AttributeColorType.Identifier) != null
                    ? device.GetAttributeValue(DaliBallastType.AttributeColorType)
                    : DaliBallastColor.Intensity;
                DaliBallastColorType colorType = DaliBallastColorConvert.ConvertToDaliBallastColorType(color);

                _daliManager.AddVirtualDevice(device.ID, address.LineEngineId, colorType, address.ProtocolType, address.ShortAddress, device.Name, DoUpdateMemberInGroups);
            }

            // Second pass: only devices not yet present are added to DaliDevices. Example: adding
            // {A, B} and then {B, C} gives DaliDevices A, B, C, while AddVirtualDevice is called
            // for B both times.
            foreach (ISystemDevice device in devices)
            {
                if (_usedDaliSystemDeviceIds.Contains(device.ID))
                {
                    continue;
                }

                DaliDevices.Add(device);
                _usedDaliSystemDeviceIds.Add(device.ID);
            }
        }

        /// <summary>
        /// Removes a range of system devices from <see cref="DaliDevices"/>.
        /// </summary>
        /// <param name="devices"></param>
        public void RemoveDaliDevices(ISystemDevice[] devices)
        {
            // Devices are removed from DaliDevices and the id set first, then from the
            // DaliManager. Devices that were never in DaliDevices are still passed to
            // RemoveVirtualDevice.
            DaliDevices.RemoveRange(devices);

            foreach (var device in devices)
            {
                _usedDaliSystemDeviceIds.Remove(device.ID);
                _daliManager.RemoveVirtualDevice(device.ID, DoUpdateMemberInGroups);
            }
        }

        /// <summary>
        /// Determines if the line specified by <paramref name="id"/> is online.
        /// </summary>
        /// <param name="id">The id of the line <see cref="Torverex.Devices.Contracts.Internal.Configuration.IBus"/>.</param>
        /// <returns><c>true</c> if the line is online, otherwise <c>false</c>.</returns>
        public bool IsLineOnline(Guid id)
        {
            // Returns false when the line is unknown or has no interface or live interface;
            // IsOnline is read only when all of these exist.
            var line = _externalLines.TryGetValue(id, out ExternalDaliLine line1) && line1.Interface?.LiveInterface != null;
            var isLineOnline = line && line1.Interface.LiveInterface.IsOnline;
            return isLineOnline;
        }

        /// <summary>
        /// Matches the <paramref name="systemDevice"/> to the <paramref name="liveDaliDevice"/>.
        /// </summary>
        /// <param name="systemDevice">The system device which should be matched.</param>
        /// <param name="liveDaliDevice">The live device to which the <paramref name="systemDevice"/> should be matched.</param>
        /// <returns><c>true</c> if the match was successful, otherwise <c>false</c>.</returns>
        public bool MatchDevice(ISystemDevice systemDevice, ILiveDaliDevice liveDaliDevice)
        {
            // Uses the injected device manager. The static overload below returns false when it is
            // given a null manager.
            return MatchDevice(_deviceManager, systemDevice, liveDaliDevice);
        }

        public static bool MatchDevice(IDevicesManager deviceManager, ISystemDevice systemDevice,
            ILiveDaliDevice liveDaliDevice)
        {
            if (deviceManager == null)
            {
                return false;
            }

            // The live device is first resolved to its available managed endpoint device, which is
            // then matched to the system device. The manager's result is returned unchanged.
            var managedDevice = deviceManager.GetManagedAvailableEndpointDevice(liveDaliDevice);
            var result = deviceManager.MatchLiveDeviceToSystemDevice(managedDevice, systemDevice);
            return result;
        }

        /// <summary>
        /// Gets the <see cref="IManagedDevice"/> for the <paramref name="liveDevice"/>. Only if this managed device is available.
        /// </summary>
        /// <param name="liveDevice">The live device from which the managed device should be returned.</param>
        /// <returns>The <see cref="IManagedDevice"/> for the <paramref name="liveDevice"/> if it is available, otherwise <c>null</c>.</returns>
        public IManagedDevice GetAvailableManagedDevice(ILiveDaliDevice liveDevice)
        {
            return _deviceManager.GetManagedAvailableEndpointDevice(liveDevice);
        }

        /// <summary>
        /// Gets the <see cref="IManagedDevice"/> for the <paramref name="liveDevice"/>.
        /// </summary>
        /// <param name="liveDevice">The live device from which the managed device should be returned.</param>
        /// <returns>The <see cref="IManagedDevice"/> for the <paramref name="liveDevice"/> if it exists, otherwise <c>null</c>.</returns>
        public IManagedDevice GetManagedDevice(ILiveDaliDevice liveDevice)
        {
            var x = _deviceManager.GetManagedEndpointDevice(liveDevice);
            return x;
        }

        /// <summary>
        /// Gets the <see cref="IManagedDevice"/> for the <paramref name="systemDevice"/>.
        /// </summary>
        /// <param name="systemDevice">The system device from which the managed device should be returned.</param>
        /// <returns>The <see cref="IManagedDevice"/> for the <paramref name="systemDevice"/> if it exists, otherwise <c>null</c>.</returns>
        public IManagedDevice GetManagedDevice(ISystemDevice systemDevice)
        {
            return _deviceManager.GetManagedDevice(systemDevice);
        }

        /// <summary>
        /// Unmatching writes the manager's empty address into the device's address attribute and
        /// clears the DALI bus connection. It returns false and changes nothing when the device is
        /// null, has no DALI line input interface, gets no empty address or has no address
        /// attribute.
        /// </summary>
        public bool UnMatchDevice(ISystemDevice device)
        {
            var busInterface = device?.FindSoleInterface(DaliLineInputBusInterface.Type);
            if (busInterface != null && _deviceManager.GetEmptyAddress(device, out var emptyAddress))
            {
                var addressAttribute = _deviceManager.GetAddressAttributeForSystemDevice(device);
                if (addressAttribute != null)
                {
                    addressAttribute.SetValue(emptyAddress);
                    busInterface.BusConnection = null;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing while DoCreateDaliGroups is false. ResynchronizeGroups calls the
        /// DaliManager directly, so it creates memberships whatever the flag is.
        /// </summary>
        public void CreateBallastsMemberOfGroups()
        {
            if (DoCreateDaliGroups)
            {
                _daliManager.CreateBallastsMemberOfGroups();
            }
        }

        /// <summary>
        /// Queries all connected lines, whether they are online or not.
        /// </summary>
        /// <returns>A list of connected devices from all DALI lines.</returns>
        public List<ILiveDaliDevice[]> GetLineConnectedItems()
        {
            // Lines with no live devices are left out, so the list holds one array per non-empty
            // line rather than one per line.
            var tmpList = new List<ILiveDaliDevice[]>();
            foreach (var pair in this.ExternalLines)
            {
                var liveDevices = pair.Value.GetLiveDevices();
                if (liveDevices.Length == 0)
                {
                    continue;
                }

                tmpList.Add(liveDevices);
            }

            return tmpList;
        }

        public ExternalDaliLine[] GetDaliLines()
        {
            return _externalLines.Values.ToArray();
        }

        public int GetDaliLinesCount()
        {
            return _externalLines.Count;
        }

        /// <summary>
        /// Keeps only the channel groups of the DALI ballast function class; only these become
        /// virtual groups.
        /// </summary>
        public List<ChannelGroupSpec> GetBallastsGroups()
        {
            var listGroups = new List<ChannelGroupSpec>();
            foreach (var group in _channelGroupManager.Groups)
            {
                if (group.FunctionClass != DaliBallastFuncSpec.Class)
                {
                    continue;
                }

                listGroups.Add(group);
            }

            return listGroups;
        }

        public HashSet<Guid> GetDeviceIdsFromGroup(Guid groupId)
        {
            return _daliManager.GetVirtualDeviceIdsFromVirtualGroup(groupId);
        }

        /// <summary>
        /// Test helper. For the level, fade and scene commands, _isTestGroupSetArcLevelHigh
        /// flips on each call, so repeated calls alternate between the two constants. The flag is
        /// shared by all command types; other types send 0 and Guid.Empty. (The Illuminate, click
        /// fade-time and xy test commands of the older engine have no group command here.)
        /// </summary>
        public void TestExecuteGroupCommand(Guid groupID, DaliInstantGroupCommand.GroupCommandType cmdType)
        {
            // new Guid() equals Guid.Empty.
            var guid = new Guid();

            uint value = 0;
            // Trace for StdDirectArcValue: with the flag false, 0xF0 is sent and the flag becomes
            // true; the next call sends 40 and sets it back to false. Any other command type sends
            // 0.
            switch (cmdType)
            {
                case DaliInstantGroupCommand.GroupCommandType.StdDirectArcValue:
                    value = (byte) (_isTestGroupSetArcLevelHigh ? 40 : 0xF0);
                    _isTestGroupSetArcLevelHigh = !_isTestGroupSetArcLevelHigh;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdSetFadeTime:
                    value = (byte) (_isTestGroupSetArcLevelHigh ? 0 : 6);
                    _isTestGroupSetArcLevelHigh = !_isTestGroupSetArcLevelHigh;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdSetFadeRate:
                    value = (byte) (_isTestGroupSetArcLevelHigh ? 0 : 15);
                    _isTestGroupSetArcLevelHigh = !_isTestGroupSetArcLevelHigh;
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdGoToScene:
                    value = (byte) (_isTestGroupSetArcLevelHigh ? 0 : 1);
                    _isTestGroupSetArcLevelHigh = !_isTestGroupSetArcLevelHigh;
                    break;
                default:
                    break;
            }

            var testCommand = new DaliInstantGroupCommand(groupID, cmdType, value, guid, true);
            _daliManager.ExecuteInstantGroupCommand(testCommand);
        }

        /// <summary>
        /// Executes instant group command at the specific dali line.
        /// </summary>
        public void ExecuteGroupCommand(DaliInstantGroupCommand groupCommand)
        {
            // A null command is ignored.
            if (groupCommand == null)
            {
                return;
            }

            _daliManager.ExecuteInstantGroupCommand(groupCommand);
        }

        /// <summary>
        /// Identifies all members of the group for 30 seconds.
        /// </summary>
        public void IdentifyGroupDevices(Guid groupId, bool doIdentify)
        {
            // doIdentify becomes the command value, 1 or 0, and Guid.Empty is passed as the fourth
            // argument.
            _daliManager.ExecuteInstantGroupCommand(
                new DaliInstantGroupCommand(
                    groupId,
                    DaliInstantGroupCommand.GroupCommandType.StdIdentifyDevices,
                    (byte) (doIdentify ? 1 : 0),
                    Guid.Empty,
                    true));
        }

        /// <summary>
        /// Unknown ids and null entries are ignored. DaliLineNameChanged is raised only after the
        /// line has taken the new name.
        /// </summary>
        public void UpdateLineDisplayName(Guid lineId, string name)
        {
            if (!_externalLines.ContainsKey(lineId))
            {
                return;
            }

            var line = _externalLines[lineId];
            if (line != null)
            {
                line.UpdateDisplayName(name);

                DaliLineNameChanged?.Invoke(this, new DaliLineEventArgs(lineId, name));
            }
        }

        public bool IsDaliDeviceType(ISystemDeviceType deviceType)
        {
            return DaliBallastType.IsDaliBallastDeviceType(deviceType);
        }

        /// <summary>
        /// These register and unregister pairs pass the per-group callbacks straight to the
        /// DaliManager, keyed by group id. Each callback receives a Guid and the new value.
        /// </summary>
        public void RegisterVirtualGroupTargetLightLevelChangedAction(Guid groupId, Action<Guid, double> actionOnTargetLightLevelChanged)
        {
            _daliManager.RegisterVirtualGroupTargetLightLevelChangedAction(groupId, actionOnTargetLightLevelChanged);
        }

        public void UnregisterVirtualGroupTargetLightLevelChangedAction(Guid groupId)
        {
            _daliManager.UnregisterVirtualGroupTargetLightLevelChangedAction(groupId);
        }

        public void RegisterVirtualGroupTargetHueLevelChangedAction(Guid groupId, Action<Guid, double> actionOnTargetHueLevelChanged)
        {
            _daliManager.RegisterVirtualGroupTargetHueLevelChangedAction(groupId, actionOnTargetHueLevelChanged);
        }

        public void UnregisterVirtualGroupTargetHueLevelChangedAction(Guid groupId)
        {
            _daliManager.UnregisterVirtualGroupTargetHueLevelChangedAction(groupId);
        }

        public void RegisterVirtualGroupTargetSaturationLevelChangedAction(Guid groupId, Action<Guid, double> actionOnTargetSaturationLevelChanged)
        {
            _daliManager.RegisterVirtualGroupTargetSaturationLevelChangedAction(groupId, actionOnTargetSaturationLevelChanged);
        }

        public void UnregisterVirtualGroupTargetSaturationLevelChangedAction(Guid groupId)
        {
            _daliManager.UnregisterVirtualGroupTargetSaturationLevelChangedAction(groupId);
        }

        public void RegisterVirtualGroupTargetColorTemperatureChangedAction(Guid groupId, Action<Guid, ushort> actionOnTargetColorTemperatureChanged)
        {
            _daliManager.RegisterVirtualGroupTargetColorTemperatureChangedAction(groupId, actionOnTargetColorTemperatureChanged);
        }

        public void UnregisterVirtualGroupTargetColorTemperatureChangedAction(Guid groupId)
        {
            _daliManager.UnregisterVirtualGroupTargetColorTemperatureChangedAction(groupId);
        }
        #endregion

        #region SL
        /// <summary>
        /// Connects a DALI master bus interface to the ExternalDaliLine of the bus it is wired to.
        /// The interface's position among the same-type bus interfaces of its device becomes the
        /// instance number. Example: a node with three such interfaces whose second one is on this
        /// bus connects as instance 1.
        /// </summary>
        public void ConnectInterface(IBusInterface busInterface)
        {
            // Nothing happens if the interface is not connected to a bus, or if that bus has no
            // line yet.
            if (busInterface?.BusConnection?.Bus == null)
            {
                return;
            }

            ExternalDaliLine line = GetDaliLine(busInterface.BusConnection.Bus.ID);
            if (line == null)
            {
                return;
            }

            foreach (IDaliInterface daliInterface in _daliInterfaceRepository.Interfaces)
            {
                // Only the first repository interface for the same device is used. The method
                // returns after it whether or not a matching bus connection was found.
                if (daliInterface.Device.ID.CompareTo(busInterface.Device.ID) == 0)
                {
                    // Starts at -1 so that the first interface of the matching type gets instance
                    // 0.
                    var instanceNo = -1;
                    foreach (IBusInterface bus in daliInterface.Device.BusInterfaces)
                    {
                        if (bus.Type != busInterface.Type)
                        {
                            continue;
                        }

                        instanceNo++;
                        if (bus.BusConnection != busInterface.BusConnection)
                        {
                            continue;
                        }

                        line.ConnectInterface((byte) instanceNo, daliInterface, busInterface);
                        return;
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Only SymplDali nodes are connected. Each of their DALI master interfaces goes to
        /// ConnectInterface, which skips the unconnected ones.
        /// </summary>
        public void ConnectDaliInterface(IDaliInterface daliInterface)
        {
            if (daliInterface.Device.Type == SymplNodeTypes.SymplDali)
            {
                System.Collections.ObjectModel.ReadOnlyCollection<IBusInterface> busInterfaces = daliInterface.Device.GetInterfaces(DaliLineBus.MasterRole.InterfaceType);
                foreach (IBusInterface busInterface in busInterfaces)
                {
                    ConnectInterface(busInterface);
                }
            }
        }

        /// <summary>
        /// The line is chosen by lineId, not by the interface's own connection. The line then
        /// disconnects the whole IDaliInterface of the first repository entry for the same device.
        /// </summary>
        public void DisconnectInterface(IBusInterface busInterface, Guid lineId)
        {
            ExternalDaliLine line = GetDaliLine(lineId);
            if (line == null)
            {
                return;
            }

            foreach (IDaliInterface daliInterface in _daliInterfaceRepository.Interfaces)
            {
                if (daliInterface.Device.ID.CompareTo(busInterface.Device.ID) == 0)
                {
                    line.DisconnectInterface(daliInterface);
                    return;
                }
            }
        }

        /// <summary>
        /// Interfaces without a bus connection are skipped; each of the others is disconnected from
        /// the line of its current bus.
        /// </summary>
        public void DisconnectDaliInterface(IDaliInterface daliInterface)
        {
            if (daliInterface?.Device == null)
            {
                return;
            }

            System.Collections.ObjectModel.ReadOnlyCollection<IBusInterface> busInterfaces = daliInterface.Device.GetInterfaces(DaliLineBus.MasterRole.InterfaceType);
            foreach (IBusInterface busInterface in busInterfaces)
            {
                if (busInterface.BusConnection != null)
                {
                    DisconnectInterface(busInterface, busInterface.BusConnection.Bus.ID);
                }
            }
        }

        /// <summary>
        /// Switches the DALI engine to externally supplied colours and pushes one ARGB value per
        /// device for scene sceneNo, built from the device's stored scene definition. Devices whose
        /// scene value is negative get no new value and keep what the engine showed before.
        /// StopOfflinePreview switches the source back.
        /// </summary>
        public void StartPreviewOfflineScene(IReadOnlyCollection<IDeviceFunction> devices, int sceneNo)
        {
            _daliEngine.ArgbSource = DaliEngineModule.ArgbValueSource.SetByExternalSource;

            foreach (IDeviceFunction device in devices)
            {
                var symplDevice = device.BusInterface.Device;
                var sceneDefinition = symplDevice.GetAttributeValue(DaliBallastType.AttributeSceneDefinition);
                var color = DaliBallastColorConvert.ConvertToDaliBallastColorType(symplDevice.GetAttributeValue(DaliBallastType.AttributeColorType));

                var sceneValue = new DaliSceneValue(sceneDefinition, sceneNo);
                if (sceneValue.Value >= 0)
                {
                    uint argb;
                    switch (color)
                    {
                        // RGB and RGBW use hue, saturation and level. Colour temperature uses the
                        // stored Kelvin value at the level, first turned into an arc byte with the
                        // logarithmic curve. Any other colour type passes that arc byte to
                        // RgbwToUInt.
                        case DaliBallastColorType.Dt8ColorRgb:
                        case DaliBallastColorType.Dt8ColorRgbw:
                            argb = Torverex.Dali.DaliGeneric.HslPercentToRgb(sceneValue.Hue, sceneValue.Saturation, sceneValue.Value);
                            break;
                        case DaliBallastColorType.Dt8ColorTemperature:
                            var arcColor = Torverex.Dali.DaliGeneric.ConvertArcPercentToByte(DaliBallastDimmingCurveType.Logarithmic, sceneValue.Value, true);
                            argb = Torverex.Dali.DaliGeneric.BlackBodyColorTemperatureKelvinToArgb(sceneValue.Temperature, arcColor);
                            break;
                        case DaliBallastColorType.ChannelTemperatureCold:
                            var arcWw = Torverex.Dali.DaliGeneric.ConvertArcPercentToByte(DaliBallastDimmingCurveType.Logarithmic, sceneValue.Value, true);
                            // Cold-channel ballasts are previewed as a 10000 K black-body colour at the
                            // scene level.
                            argb = Torverex.Dali.DaliGeneric.BlackBodyColorTemperatureKelvinToArgb(10000, arcWw);
                            break;
                        case DaliBallastColorType.ChannelTemperatureWarm:
                            var arcCw = Torverex.Dali.DaliGeneric.ConvertArcPercentToByte(DaliBallastDimmingCurveType.Logarithmic, sceneValue.Value, true);
                            // Warm-channel ballasts are previewed as a 3000 K black-body colour at the
                            // scene level.
                            argb = Torverex.Dali.DaliGeneric.BlackBodyColorTemperatureKelvinToArgb(3000, arcCw);
                            break;
                        default:
                            var arc = Torverex.Dali.DaliGeneric.ConvertArcPercentToByte(DaliBallastDimmingCurveType.Logarithmic, sceneValue.Value, true);
                            argb = Torverex.Dali.DaliGeneric.RgbwToUInt(arc, true);
                            break;
                    }

                    _daliEngine.SetExternalArgbValue(symplDevice.ID, argb);
                }
            }
        }

        /// <summary>
        /// Hands the colour source back to the line engines and refreshes the preview from their
        /// live values, ending StartPreviewOfflineScene.
        /// </summary>
        public void StopOfflinePreview()
        {
            _daliEngine.ArgbSource = DaliEngineModule.ArgbValueSource.SetByLineEngine;
            _daliEngine.PreviewLiveValues();
        }

        /// <summary>
        /// Executes the scene on all ballasts of a virtual group.
        /// </summary>
        public void PlayScene(LayoutGroup editedSceneGroup, uint sceneNo)
        {
            // Sent as StdGoToScene with sceneNo as the value; it goes through ExecuteGroupCommand
            // like any other group command.
            var testCommand = new DaliInstantGroupCommand(editedSceneGroup.ID, DaliInstantGroupCommand.GroupCommandType.StdGoToScene, sceneNo, Guid.Empty, true);
            ExecuteGroupCommand(testCommand);
        }

        /// <summary>
        /// Rebuilds every ballast virtual group from the channel groups. Each group is added, its
        /// members are replaced by the devices behind its functions, and DaliGroupMemberChanged is
        /// raised for it. Members are updated with false instead of DoUpdateMemberInGroups, and the
        /// final CreateBallastsMemberOfGroups runs even when DoCreateDaliGroups is false.
        /// </summary>
        public void ResynchronizeGroups()
        {
            List<ChannelGroupSpec> ballastGroups = GetBallastsGroups();

            foreach (ChannelGroupSpec ccgs in ballastGroups)
            {
                // Add virtual group.
                _daliManager.AddVirtualGroup(ccgs.Id, ccgs.Name, DoUpdateMemberInGroups);

                // Adjust virtual group members.
                var members = new HashSet<Guid>();
                foreach (var func in ccgs.Items)
                {
                    // Collected in a HashSet, so a device with several functions in one group is
                    // added once.
                    var ballastFunc = (DeviceFunction)func;
                    members.Add(ballastFunc.BusInterface.Device.ID);
                }
                _daliManager.UpdateVirtualGroupMembers(ccgs.Id, members, false);

                DaliGroupMemberChanged?.Invoke(this, new GroupMemberEventArgs(ccgs.Id));
            }

            // Create members of groups for all devices which belongs to a group.
            _daliManager.CreateBallastsMemberOfGroups();
        }

        /// <summary>
        /// System devices matched to this address are unmatched before the line acts. Instance 0xFF
        /// together with unMatchAll true catches every instance number at that short address.
        /// </summary>
        public void DeleteDeviceShortAddress(Guid lineId, DaliProtocolType protocolType, byte shortAddress)
        {
            UnMatchDevicesByDaliAddress(lineId, protocolType, shortAddress, 0xFF, true);

            ExternalDaliLine externalDaliLine = GetDaliLine(lineId);
            externalDaliLine?.DeleteDeviceShortAddress(protocolType, shortAddress);
        }

        /// <summary>
        /// Unmatches by the old short address, in the same way as DeleteDeviceShortAddress, before
        /// the line changes the address.
        /// </summary>
        public void ModifyDeviceShortAddress(Guid lineId, DaliProtocolType protocolType, byte oldShortAddress, byte newShortAddress)
        {
            UnMatchDevicesByDaliAddress(lineId, protocolType, oldShortAddress, 0xFF, true);

            ExternalDaliLine externalDaliLine = GetDaliLine(lineId);
            externalDaliLine?.ModifyRealDeviceShortAddress(protocolType, oldShortAddress, newShortAddress);
        }

        public void RescanDevice(Guid lineId, DaliProtocolType protocolType, byte shortAddress)
        {
            ExternalDaliLine externalDaliLine = GetDaliLine(lineId);
            externalDaliLine?.RescanRealDevice(protocolType, shortAddress);
        }

        public void ResetDevice(Guid lineId, DaliProtocolType protocolType, byte shortAddress)
        {
            ExternalDaliLine externalDaliLine = GetDaliLine(lineId);
            externalDaliLine?.ResetRealDevice(protocolType, shortAddress);
        }

        /// <summary>
        /// Unmatches everything at this address before the real device is removed from the line.
        /// </summary>
        public void RemoveRealDevice(Guid lineId, DaliProtocolType protocolType, byte shortAddress)
        {
            UnMatchDevicesByDaliAddress(lineId, protocolType, shortAddress, 0xFF, true);

            ExternalDaliLine externalDaliLine = GetDaliLine(lineId);
            externalDaliLine?.RemoveRealDevice(protocolType, shortAddress);
        }

        /// <summary>
        /// Removes every offline live device from the line, unmatching its system device first.
        /// Instances are judged by their parent's online state, so an instance of an online parent
        /// stays even if it reports offline itself.
        /// </summary>
        public void RemoveAllDisconnectedRealDevices(Guid lineId)
        {
            var externalDaliLine = GetDaliLine(lineId);
            if (externalDaliLine == null)
            {
                return;
            }

            var devicesToRemove = new List<DaliDeviceAddress>();
            var systemDevicesToUnMatch = new List<ISystemDevice>();
            var liveDaliDevices = externalDaliLine.GetLiveDevices();
            foreach (var liveDevice in liveDaliDevices)
            {
                if (liveDevice.ParentLiveDevice != null ? liveDevice.ParentLiveDevice.IsOnline : liveDevice.IsOnline)
                {
                    continue;
                }

                if (liveDevice.HasSystemDevice)
                {
                    UnMatchDevice(liveDevice.GetSystemDevice());
                }

                devicesToRemove.Add(new DaliDeviceAddress(lineId, liveDevice.RealDeviceAddress.ProtocolType,
                    liveDevice.RealDeviceAddress.ShortAddress, 0xFF));
            }

            foreach (var deviceAddress in devicesToRemove)
            {
                externalDaliLine?.RemoveRealDevice(deviceAddress.ProtocolType, deviceAddress.ShortAddress);
            }
        }

        /// <summary>
        /// Unmatches and removes every live device of the chosen input protocol on the line.
        /// Devices of any other protocol, ballasts included, are kept.
        /// </summary>
        public void RemoveAllInputDevices(ExternalDaliLine externalDaliLine, DaliLineInputType lineInputType)
        {
            if (externalDaliLine == null)
            {
                return;
            }

            // The mapping crosses over: line input type Dali pairs with the SyrovioInput protocol,
            // and any other line input type pairs with DaliInput. The export uses the same
            // pairing. So passing Dali removes the SyrovioInput devices.
            var inputType = lineInputType == DaliLineInputType.DaliInput ? DaliProtocolType.SyrovioInput : DaliProtocolType.DaliInput;

            var devicesToRemove = new List<DaliDeviceAddress>();
            var liveDaliDevices = externalDaliLine.GetLiveDevices();
            foreach (var liveDevice in liveDaliDevices)
            {
                if (liveDevice.RealDeviceAddress.ProtocolType != inputType)
                {
                    continue;
                }

                if (liveDevice.HasSystemDevice)
                {
                    UnMatchDevice(liveDevice.GetSystemDevice());
                }

                devicesToRemove.Add(new DaliDeviceAddress(externalDaliLine.LineId, liveDevice.RealDeviceAddress.ProtocolType,
                    liveDevice.RealDeviceAddress.ShortAddress, 0xFF));
            }

            foreach (var deviceAddress in devicesToRemove)
            {
                externalDaliLine?.RemoveRealDevice(deviceAddress.ProtocolType, deviceAddress.ShortAddress);
            }
        }
        #region Match

        /// <summary>
        /// Unmatches each DALI system device in DaliDevices whose stored address has this line,
        /// protocol and short address. With unMatchAll set, the instance number is ignored;
        /// otherwise it must equal instanceNo. Example: for a device at short address 5 with
        /// instances 0 and 1, a call with instanceNo 1 and unMatchAll false unmatches only instance
        /// 1.
        /// </summary>
        public void UnMatchDevicesByDaliAddress(Guid lineId, DaliProtocolType protocolType, byte shortAddress, byte instanceNo, bool unMatchAll)
        {
            foreach (var systemDevice in DaliDevices)
            {
                if (!Torverex.Devices.Interfaces.Dali.DaliTypes.IsDaliDevice(systemDevice))
                {
                    continue;
                }

                var busInterface = systemDevice.FindSoleInterface(DaliLineInputBusInterface.Type);
                if (busInterface == null)
                {
                    continue;
                }

                var deviceAddress = busInterface.GetAttributeValue(DaliLineInputBusInterface.AttributeDeviceAddress);
                if (deviceAddress.LineEngineId != lineId
                    || deviceAddress.ProtocolType != protocolType
                    || deviceAddress.ShortAddress != shortAddress
                    || (!unMatchAll && deviceAddress.InstanceNo != instanceNo))
                {
                    continue;
                }

                UnMatchDevice(systemDevice);
            }
        }
        #endregion

        #endregion

        #endregion

        #region protected/public virtual methods
        #region INotifyPropertyChanged

        /// <summary>
        /// With no explicit name, the caller's member name is reported through CallerMemberName.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region SL
        protected virtual void OnDeviceStateChanged(Torverex.Devices.Interfaces.Dali.DaliDeviceStateEventArgs e)
        {
            DeviceStateChanged?.Invoke(this, e);
        }
        #endregion
        #endregion

        #region internal (only used in the SL)
        /// <summary>
        /// Subscribes to NameChanged on every non-null group of every layout and records each
        /// group. Two calls without an unregister in between would subscribe twice, which is why
        /// OnLayoutModelGroupListChanged unregisters first.
        /// </summary>
        internal void RegisterLayoutModelGroupListChangedEvents()
        {
            foreach (var layout in _layoutModel.Layouts)
            {
                foreach (var group in layout.Groups)
                {
                    if (group == null)
                    {
                        continue;
                    }

                    group.NameChanged += OnLayoutModelGroupNameChanged;
                    _lastRegisteredLayoutGroups.Add(group);
                }
            }
        }

        /// <summary>
        /// Creates the line engine and its ExternalDaliLine for a DALI line bus; a null bus or a
        /// bus id already present is ignored. The line gets
        /// DecWaitingForMassInitializingDeviceCounter as its callback, so its devices count down
        /// the initialization cycle.
        /// </summary>
        internal void AddDaliLine(IBus bus, bool startLineEngineThread)
        {
            if (bus == null)
            {
                return;
            }

            if (_externalLines.ContainsKey(bus.ID))
            {
                return;
            }

            var lineInputType = bus.GetAttributeValue(DaliLineBus.AttributeLineInputType);
            // The engine thread is started at the end only when startLineEngineThread is true.
            // DaliLineAdded is raised before that.
            IDaliLineEngine ile = _daliManager.AddDaliLine(bus.ID, lineInputType, TaskManageType.Manual);
            var line = new ExternalDaliLine(ile, _deviceManager, _daliManager, bus.Name, DecWaitingForMassInitializingDeviceCounter, _dataCollector, _dateTimeProvider);

            // Both handlers are removed again in RemoveDaliLine before the line is disposed.
            ile.DevicesChanged += line.OnChangeDevices;
            line.DeviceStateChanged += HandleExternalLineOnDeviceStateChanged;

            _externalLines.Add(ile.Id, line);
            DaliLineAdded?.Invoke(this, new ExternalDaliLineEngineEventArgs(ExternalDaliLineEngineEventArgs.DaliLineEngineEventType.Add, line));

            if (startLineEngineThread)
            {
                ile.StartEngineThread();
            }
        }

        /// <summary>
        /// Makes the set of lines match the given buses. Lines for buses no longer listed are
        /// removed first, then lines are added for new buses, and buses already present keep their
        /// line unchanged. A null or empty list clears everything through Clear, which also resets
        /// the initialization cycle.
        /// </summary>
        internal void UpdateDaliLines(List<IBus> daliLineBusses, bool startLineEngineThread)
        {
            if (daliLineBusses == null)
            {
                Clear();
                return;
            }

            if (daliLineBusses.Count == 0)
            {
                Clear();
                return;
            }

            var addedDaliLines = new List<IBus>();
            var modifiedDaliLines = new List<IBus>();
            foreach (var bus in daliLineBusses)
            {
                if (_externalLines.ContainsKey(bus.ID))
                {
                    modifiedDaliLines.Add(bus);
                    continue;
                }

                addedDaliLines.Add(bus);
            }


            var externalLineIdsTmp = new List<Guid>(_externalLines.Keys);
            foreach (var bus in daliLineBusses)
            {
                externalLineIdsTmp.Remove(bus.ID);
            }

            foreach (var lineId in externalLineIdsTmp)
            {
                RemoveDaliLine(lineId);
            }

            foreach (IBus bus in addedDaliLines)
            {
                AddDaliLine(bus, startLineEngineThread);
            }
        }

        /// <summary>
        /// Guid.Empty is ignored. For an unknown id the DaliManager and dictionary removals still
        /// run and Ready is reported if no lines remain, but no DaliLineRemoved is raised.
        /// </summary>
        internal void RemoveDaliLine(Guid busID)
        {
            if (busID == Guid.Empty)
            {
                return;
            }
            var line = GetDaliLine(busID);
            var lineEngine = line?.LineEngine;
            if (lineEngine != null)
            {
                lineEngine.DevicesChanged -= line.OnChangeDevices;
            }

            if (line != null)
            {
                line.DeviceStateChanged -= HandleExternalLineOnDeviceStateChanged;
            }

            // The line is taken out of the DaliManager and the dictionary before it is disposed.
            // DaliLineRemoved is raised last, after Dispose, and carries the disposed line.
            _daliManager.RemoveDaliLine(busID);
            _externalLines.Remove(busID);
            line?.Dispose();
            // Reaching zero lines reports the manager as Ready.
            if (_externalLines.Count == 0)
            {
                FireDaliManagerStateChanged(DaliManagerStateProgress.ManagerState.Ready);
            }

            if (line?.LineEngine != null)
            {
                DaliLineRemoved?.Invoke(this, new ExternalDaliLineEngineEventArgs(ExternalDaliLineEngineEventArgs.DaliLineEngineEventType.Remove, line));
            }
        }

        /// <summary>
        /// Null is ignored; otherwise all DALI master interfaces of a SymplDali node are connected
        /// to their lines.
        /// </summary>
        internal void AddDaliInterface(IDaliInterface @interface)
        {
            if (@interface == null)
            {
                return;
            }

            ConnectDaliInterface(@interface);
        }

        internal void RemoveDaliInterface(IDaliInterface @interface)
        {
            // Null is ignored; otherwise every connected DALI master interface of the device is
            // disconnected from its line.
            if (!(@interface != null))
            {
                return;
            }

            DisconnectDaliInterface(@interface);
        }

        internal IDaliLineEngine GetDaliLineEngine(Guid id)
        {
            return _daliManager.GetDaliLineEngine(id);
        }

        internal void UpdateDeviceAddress(Guid id, DaliDeviceAddress address)
        {
            // Invalid addresses are ignored; otherwise the virtual device moves to the new line,
            // protocol and short address.
            if (!address.IsValid)
            {
                return;
            }

            _daliManager.UpdateVirtualDeviceShortAddress(id, address.LineEngineId, address.ProtocolType,
                address.ShortAddress, DoUpdateMemberInGroups);
        }

        /// <summary>
        /// Routes a configuration attribute change to the line named in the device's stored
        /// address. Devices without a DALI line input interface, or on an unknown line, are
        /// ignored.
        /// </summary>
        internal void UpdateDeviceConfig(ISystemDevice device, IAttributeAccessorBase attribute)
        {
            var busInterface = device.FindSoleInterface(DaliLineInputBusInterface.Type);
            if (busInterface != null)
            {
                var address = busInterface.GetAttributeValue(DaliLineInputBusInterface.AttributeDeviceAddress);
                if (_externalLines.TryGetValue(address.LineEngineId, out ExternalDaliLine line))
                {
                    line.UpdateDeviceConfig(device, attribute);
                }
            }
        }

        internal bool CheckGroupRealBallastValuesAreInitialized(Guid groupId)
        {
            return _daliManager.CheckGroupRealBallastValuesAreInitialized(groupId);
        }
        
        #endregion
        #region private methods

        /// <summary>
        /// Unmatches every system device that the line reports as matched to an instance at this
        /// protocol and short address. Nothing happens for an unknown line, or when the line
        /// reports no matches.
        /// </summary>
        private void UnMatchAllMatchedInstances(Guid lineId, DaliProtocolType protocolType, byte shortAddress)
        {
            var line = GetDaliLine(lineId);
            if (line == null)
            {
                return;
            }

            if (!line.GetMatchtedDaliSystemDeviceInstances(protocolType, shortAddress, out var systemDevices))
            {
                return;
            }

            foreach (var systemDevice in systemDevices)
            {
                UnMatchDevice(systemDevice);
            }
        }

        /// <summary>
        /// Builds the SymplDaliNodeDevice elements in four steps. It groups lines by the system
        /// device of their node, collects address data per node, assigns free IP addresses where
        /// none is known, and then writes each node with its lines.
        /// </summary>
        private string ExportDevicesSimulatorInterfacesXml()
        {
            string str = string.Empty;

            // Generate dictionary containing all lines devices assuming the system device guid of the sympl node and all DALI lines of the system device as the value.
            var daliLines = new Dictionary<Guid, List<ExternalDaliLine>>();
            foreach (var linePair in ExternalLines)
            {
                var busId = linePair.Key;
                var externalDaliLine = linePair.Value;
                var symplSystemDeviceId = externalDaliLine.AssignedSystemDeviceId;
                // A line without an assigned node takes the first supported node type found among
                // the devices in the master role of its bus.
                if (symplSystemDeviceId == Guid.Empty)
                {
                    // External system device is not available, try to find a system device
                    var systemDevice = _systemModel.GetBus(busId);
                    if (systemDevice == null)
                    {
                        continue;
                    }
                    var masterRole = systemDevice.FindRole(DaliLineBus.MasterRole.Name);
                    if (masterRole == null)
                    {
                        continue;
                    }

                    foreach (var busInterface in masterRole.Devices)
                    {
                        if (!SymplNodeDaliTypes.IsSupportedType(busInterface.Device.Type))
                        {
                            continue;
                        }

                        symplSystemDeviceId = busInterface.Device.ID;
                        break;
                    }
                }

                if (symplSystemDeviceId == Guid.Empty)
                {
                    // no idea what to do with this line, if no system device is assigned no one will be able to communicate to it -> skip this line
                    continue;
                }

                // Several lines on one node end up in the same list, in ExternalLines order.
                if (!daliLines.TryGetValue(symplSystemDeviceId, out var externalNodeLines))
                {
                    externalNodeLines = new List<ExternalDaliLine>();
                }

                externalNodeLines.Add(externalDaliLine);
                daliLines[symplSystemDeviceId] = externalNodeLines;
            }

            // create device data objects
            const long startAddress = 0xC0A87B0A;
            const long endAddress = 0xC0A87BFF;

            // IP addresses already taken, held as 32-bit numbers, so the pool hands out neither an
            // address a live node uses nor one it has already given out.
            var symplNodeDeviceDataObjects = new HashSet<long>();
            var daliInterfaces = new Dictionary<Guid, DaliInterfaceData>();
            foreach (var nodePair in daliLines)
            {
                var systemDeviceId = nodePair.Key;
                var externalLines = nodePair.Value;
                // Node data is taken from the first line of the node only.
                var externalLine = externalLines.First();
                if (externalLine == null)
                {
                    continue;
                }

                var interfaceData = new DaliInterfaceData(systemDeviceId);
                var symplDevice = (ILiveENet2InterfaceSympl)externalLine.Interface?.LiveInterface;
                // Live data is used only when name, IP and MAC are all known; otherwise the model
                // fallback below applies.
                if (
                    symplDevice?.Device?.Name != null
                    && symplDevice?.Device?.IpAddress != null
                    && symplDevice?.Device?.Mac != null)
                {
                    interfaceData.DisplayName = symplDevice.Name;
                    interfaceData.IpAddress = symplDevice.Device.IpAddress;
                    interfaceData.MacAddress = symplDevice.Device.Mac;

                    var ipBytes = interfaceData.IpAddress.GetAddressBytes();
                    if (ipBytes.Length >= 4)
                    {
                        // Packs the bytes in big-endian order: b0.b1.b2.b3 becomes b0·2^24 +
                        // b1·2^16 + b2·2^8 + b3, the same form as the pool constants.
                        long ipLongValue = (((long)ipBytes[0]) << 24) + (((long)ipBytes[1]) << 16) +
                                           (((long)ipBytes[2]) << 8) + ipBytes[3];
                        symplNodeDeviceDataObjects.Add(ipLongValue);
                    }

                    // These are direct casts, so a live interface or device of another type throws
                    // InvalidCastException here.
                    var remoteDevice = (RemoteENet2DeviceSympl)symplDevice.Device;
                    var symplDeviceConfigurationSymplDali = (ENet2DeviceConfigurationSymplDali)remoteDevice?.DeviceConfiguration;
                    if (symplDeviceConfigurationSymplDali != null)
                    {
                        interfaceData.SubNetMask = (IPAddress)symplDeviceConfigurationSymplDali.GetProperty(ENet2DeviceConfigurationSympl.SubnetMaskProperty).GetValue();
                        interfaceData.SoftwareVersion = symplDeviceConfigurationSymplDali.GetProperty(ENet2DeviceConfigurationSympl.HardwareVersionProperty).GetValue().ToString();
                        interfaceData.HardwareVersion = symplDeviceConfigurationSymplDali.GetProperty(ENet2DeviceConfigurationSympl.HardwareVersionProperty).GetValue().ToString();
                    }
                }

                // Without live IP data, the node's name comes from the system model and its MAC
                // from the unique id of its Transport bus interface. IpAddress stays null for the
                // pool step.
                if (interfaceData.IpAddress == null)
                {
                    var systemDevice = _systemModel.GetDevice(systemDeviceId);
                    if (systemDevice != null)
                    {
                        interfaceData.DisplayName = systemDevice.Name;
                        var transport = systemDevice.FindBusInterface("Transport");
                        if (transport != null)
                        {
                            var uniqueHardwareId = (Guid)transport.GetAttribute<Guid>(SymplBusInterface.AttributeUniqueId).GetValue();
                            interfaceData.SetMacAddressFromUniqueHardwareId(uniqueHardwareId);
                        }
                    }
                }

                // Nodes without a MAC, or whose MAC bytes are all zero, are left out of the export
                // together with their lines.
                if (interfaceData.MacAddress == null)
                {
                    continue;
                }

                var macBytea = interfaceData.MacAddress.GetAddressBytes();
                var add = false;
                foreach (var b in macBytea)
                {
                    if (b <= 0)
                    {
                        continue;
                    }

                    add = true;
                    break;
                }

                if (add)
                {
                    daliInterfaces.Add(systemDeviceId, interfaceData);
                }
            }

            // in case an ip address is not assigned -> add one
            foreach (var interfacePair in daliInterfaces)
            {
                var interfaceData = interfacePair.Value;
                if (interfaceData.IpAddress != null)
                {
                    continue;
                }

                // The first free value is taken and marked as used, so two nodes never get the
                // same pool address. If the pool runs out, IpAddress stays null and its attribute
                // is written empty.
                for (var ipLongValue = startAddress; ipLongValue < endAddress; ipLongValue++)
                {
                    if (symplNodeDeviceDataObjects.Contains(ipLongValue))
                    {
                        continue;
                    }

                    var array = new byte[4];
                    array[0] = (byte)((ipLongValue >> 24) & 0xFF);
                    array[1] = (byte)((ipLongValue >> 16) & 0xFF);
                    array[2] = (byte)((ipLongValue >> 8) & 0xFF);
                    array[3] = (byte)(ipLongValue & 0xFF);
                    symplNodeDeviceDataObjects.Add(ipLongValue);

                    interfaceData.IpAddress = new IPAddress(array);
                    break;
                }
            }

            foreach (var interfacePair in daliInterfaces)
            {
                var interfaceData = interfacePair.Value;
                // A null IpAddress, SubNetMask or version is written as an empty attribute value.
                str += "    <SymplDaliNodeDevice Identifier=\"" + RemoveInvalidXmlChars(interfaceData.DisplayName) + "\" " +
                       "IpAddress=\"" + interfaceData.IpAddress?.ToString() + "\" " +
                       "SubNetMask=\"" + interfaceData.SubNetMask?.ToString() + "\" " +
                       "MacAddress=\"" + interfaceData.GetMacAsString() + "\" " +
                       "Guid=\"" + interfaceData.SystemDeviceId.ToString() + "\" " +
                       "SoftwareVersion=\"" + interfaceData.SoftwareVersion + "\" " +
                       "HardwareVersion=\"" + interfaceData.HardwareVersion + "\">\n";

                if (daliLines.TryGetValue(interfaceData.SystemDeviceId, out var nodeDaliLines))
                {
                    foreach (var externalDaliLine in nodeDaliLines)
                    {
                        str += ExportDevicesSimulatorLinesXml(externalDaliLine);
                    }
                }

                str += "    </SymplDaliNodeDevice>\n";
            }

            return str;
        }

        private string ExportDevicesSimulatorLinesXml(ExternalDaliLine externalLine)
        {
            var liveDevices = externalLine.GetLiveDevices();
            // The line input type Dali is exported as SyrovioInput; every other type is exported as
            // DaliInput.
            var inputType = externalLine.LineEngine.LineInputType == DaliLineInputType.DaliInput ? "SyrovioInput" : "DaliInput";

            var str =
                "      <Line Identifier=\"" + RemoveInvalidXmlChars(externalLine.DisplayName) + "\" InputType=\"" + inputType + "\">\n" +
                    this.ExportDevicesSimulatorDevicesXml(liveDevices) +
                "      </Line>\n";

            return str;
        }

        private string ExportDevicesSimulatorDevicesXml(ILiveDaliDevice[] daliDevices)
        {
            var str = string.Empty;
            foreach (var device in daliDevices)
            {
                // Instances, which have a parent, are skipped here; standard inputs write theirs
                // through ExportDevicesSimulatorStdInputInstancesXml.
                if (device.ParentLiveDevice != null)
                {
                    continue;
                }

                // A device that matches none of the three type checks is not exported.
                if (DaliBallastType.IsDaliBallastDeviceType(device.Type))
                {
                    str += this.ExportDevicesSimulatorBallastXml(device);
                    continue;
                }

                if (DaliOsmInputTypes.IsDaliOsmInputDeviceType(device.Type))
                {
                    str += this.ExportDevicesSimulatorSyrovioInputXml(device);
                    continue;
                }

                if (DaliStdInputTypes.IsDaliStdInputDeviceDeviceType(device.Type))
                {
                    str += this.ExportDevicesSimulatorStdInputXml(device);
                }
            }

            return str;
        }

        /// <summary>
        /// An unnamed input takes the next Input#n, a counter shared with SyrovioInput.
        /// RandomAddress is the short address plus 100, so short address 7 gives 107.
        /// </summary>
        private string ExportDevicesSimulatorStdInputXml(ILiveDaliDevice daliDevice)
        {
            string name;
            if (!daliDevice.HasSystemDevice)
            {
                name = "Input#" + this.InputExportAutoNameNumber++;
            }
            else
            {
                name = RemoveInvalidXmlChars(daliDevice.Name);
            }

            var str =
                "        <Input Identifier=\"" + name + "\"" +
                " ShortAddress=\"" + daliDevice.RealDeviceAddress.ShortAddress + "\"" +
                " RandomAddress=\"" + (daliDevice.RealDeviceAddress.ShortAddress + 100) + "\"" +
                " InputType=\"" + GetDaliStdInputDeviceType(daliDevice.Type) + "\" >\n" +
                this.ExportDevicesSimulatorStdInputInstancesXml(daliDevice) +
                "        </Input>\n";

            return str;
        }

        /// <summary>
        /// Instances are looked up again on the parent's line by protocol and short address, and
        /// written in the order returned.
        /// </summary>
        private string ExportDevicesSimulatorStdInputInstancesXml(ILiveDaliDevice parentDaliDevice)
        {
            var str = "";

            ExternalDaliLine externalDaliLine;
            if (this.ExternalLines.TryGetValue(parentDaliDevice.RealDeviceAddress.LineEngineId, out externalDaliLine))
            {
                List<ILiveDaliDevice> instances;
                if (externalDaliLine.GetLiveDaliDeviceInstances(false, parentDaliDevice.RealDeviceAddress.ProtocolType, parentDaliDevice.RealDeviceAddress.ShortAddress, out instances))
                {
                    foreach (var daliInstance in instances)
                    {
                        str += this.ExportDevicesSimulatorStdInputInstanceXml(daliInstance);
                    }
                }
            }

            return str;
        }

        private string ExportDevicesSimulatorStdInputInstanceXml(ILiveDaliDevice daliInstance)
        {
            // A direct cast: a null device gives an empty result, while a device of another type
            // throws InvalidCastException.
            var liveDaliInputInstance = (ILiveDaliInputInstance)daliInstance;
            if (liveDaliInputInstance == null)
            {
                return string.Empty;
            }

            var name = string.Empty;
            var insType = string.Empty;
            var resolution = string.Empty;

            // Resolution is written only for generic, absolute and light-sensor instances. Unnamed
            // instances are named by type and instance number, e.g. Button#2, and unknown instance
            // types produce no element.
            if (DaliStdInputTypes.IsDaliStdInputGenericDeviceType(daliInstance.Type))
            {
                insType = "Generic";
                resolution = liveDaliInputInstance.Resolution.ToString();

                name = daliInstance.HasSystemDevice ? RemoveInvalidXmlChars(daliInstance.Name) : "Generic#" + daliInstance.RealDeviceAddress.InstanceNo;
            }
            else if (DaliStdInputTypes.IsDaliStdInputPushButtonDeviceType(daliInstance.Type))
            {
                insType = "PushButton";
                name = daliInstance.HasSystemDevice ? RemoveInvalidXmlChars(daliInstance.Name) : "Button#" + daliInstance.RealDeviceAddress.InstanceNo;
            }
            else if (DaliStdInputTypes.IsDaliStdInputOccupancySensorDeviceType(daliInstance.Type))
            {
                insType = "OccupancySensor";
                name = daliInstance.HasSystemDevice ? RemoveInvalidXmlChars(daliInstance.Name) : "Move#" + daliInstance.RealDeviceAddress.InstanceNo;
            }
            else if (DaliStdInputTypes.IsDaliStdInputAbsoluteDeviceType(daliInstance.Type))
            {
                insType = "AbsoluteInput";
                resolution = liveDaliInputInstance.Resolution.ToString();

                name = daliInstance.HasSystemDevice ? RemoveInvalidXmlChars(daliInstance.Name) : "Absolute#" + daliInstance.RealDeviceAddress.InstanceNo;
            }
            else if (DaliStdInputTypes.IsDaliStdInputLightSensorDeviceType(daliInstance.Type))
            {
                insType = "LightSensor";
                resolution = liveDaliInputInstance.Resolution.ToString();

                name = daliInstance.HasSystemDevice ? RemoveInvalidXmlChars(daliInstance.Name) : "Light#" + daliInstance.RealDeviceAddress.InstanceNo;
            }
            else
            {
                return string.Empty;
            }

            var resol = string.IsNullOrEmpty(resolution) ? "" : " Resolution=\"" + resolution + "\" ";
            var str =
                          "          <InputInstance " +
                            "Identifier=\"" + name + "\" " +
                            "InstanceNo=\"" + daliInstance.RealDeviceAddress.InstanceNo + "\" " +
                            "InstanceType=\"" + insType + "\" " +
                            resol + "/>\n";

            return str;
        }

        /// <summary>
        /// An unnamed ballast takes the next Ballast#n. RandomAddress is again the short address
        /// plus 100, and the DT6 and DT8 child elements are each optional.
        /// </summary>
        private string ExportDevicesSimulatorBallastXml(ILiveDaliDevice daliDevice)
        {
            string name;
            if (!daliDevice.HasSystemDevice)
            {
                name = "Ballast#" + this.BallastExportAutoNameNumber++;
            }
            else
            {
                name = RemoveInvalidXmlChars(daliDevice.Name);
            }

            var str =
                "        <Ballast Identifier=\"" + name + "\"" +
                " ShortAddress=\"" + daliDevice.RealDeviceAddress.ShortAddress + "\"" +
                " RandomAddress=\"" + (daliDevice.RealDeviceAddress.ShortAddress + 100) + "\"" +
                " >\n" +
                ExportDevicesSimulatorBallastDt6(daliDevice) +
                ExportDevicesSimulatorBallastDt8(daliDevice) +
                "        </Ballast>\n";

            return str;
        }

        /// <summary>
        /// Only a live ballast that reports no DT6 dimming-curve support omits the element. Any
        /// device that is not an ILiveDaliBallast gets it.
        /// </summary>
        private static string ExportDevicesSimulatorBallastDt6(ILiveDaliDevice daliDevice)
        {
            var daliBallast = daliDevice as ILiveDaliBallast;
            if (daliBallast != null)
            {
                if (!daliBallast.IsDt6DimmingCurveSupport)
                {
                    return string.Empty;
                }
            }

            return "            <BallastDeviceType6 DimmingCurve=\"Logarithmic\"/>\n";
        }

        /// <summary>
        /// Reads the colour type from the matched system device, so an unmatched ballast or one
        /// without the attribute gets no DT8 element. Colour temperature and RGB/RGBW map to a
        /// ColorType, and channel and intensity types give nothing. Any other enum value throws,
        /// which aborts the whole export.
        /// </summary>
        private static string ExportDevicesSimulatorBallastDt8(ILiveDaliDevice daliLiveDevice)
        {
            var dt8Device = daliLiveDevice?.GetSystemDevice();
            if (dt8Device == null)
            {
                return string.Empty;
            }

            if (!dt8Device.TryGetAttributeValue(DaliBallastType.AttributeColorType, out DaliBallastColor colorType))
            {
                return string.Empty;
            }

            var dt8ColorType = string.Empty;
            switch (colorType)
            {
                case DaliBallastColor.Dt8ColorTemperature:
                    dt8ColorType = "ColorTemperature";
                    break;
                case DaliBallastColor.Dt8ColorRgb:
                case DaliBallastColor.Dt8ColorRgbw:
                    dt8ColorType = "ColorRgbwaf";
                    break;
                case DaliBallastColor.Intensity:
                case DaliBallastColor.ChannelTemperatureWarm:
                case DaliBallastColor.ChannelTemperatureCold:
                case DaliBallastColor.ChannelColorRed:
                case DaliBallastColor.ChannelColorGreen:
                case DaliBallastColor.ChannelColorBlue:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (string.IsNullOrWhiteSpace(dt8ColorType))
            {
                return string.Empty;
            }

            return "            <BallastDeviceType8 ColorType=\"" + dt8ColorType + "\"/>\n";
        }

        /// <summary>
        /// Shares the Input#n counter with standard inputs, so numbering runs on across both kinds
        /// in export order.
        /// </summary>
        private string ExportDevicesSimulatorSyrovioInputXml(ILiveDaliDevice daliDevice)
        {
            string name;
            if (!daliDevice.HasSystemDevice)
            {
                name = "Input#" + this.InputExportAutoNameNumber++;
            }
            else
            {
                name = RemoveInvalidXmlChars(daliDevice.Name);
            }

            var str =
                "        <SyrovioInput Identifier=\"" + name + "\"" +
                " ShortAddress=\"" + daliDevice.RealDeviceAddress.ShortAddress + "\"" +
                " RandomAddress=\"" + (daliDevice.RealDeviceAddress.ShortAddress + 100) + "\"" +
                " InputType=\"" + GetDaliSyrovioInputDeviceType(daliDevice.Type) + "\"" +
                " />\n";

            return str;
        }

        /// <summary>
        /// Unknown types give an empty InputType attribute; GetDaliStdInputDeviceType below does
        /// the same.
        /// </summary>
        private static string GetDaliSyrovioInputDeviceType(ISystemDeviceType deviceType)
        {
            if (deviceType == DaliOsmInputTypes.DaliButton)
            {
                return "Button";
            }

            if (deviceType == DaliOsmInputTypes.DaliPir)
            {
                return "Pir";
            }

            if (deviceType == DaliOsmInputTypes.DaliLightSensor)
            {
                return "LightSensor";
            }

            return string.Empty;
        }

        private static string GetDaliStdInputDeviceType(ISystemDeviceType deviceType)
        {
            if (deviceType == DaliStdInputTypes.DaliStdInputGeneric)
            {
                return "Generic";
            }

            if (deviceType == DaliStdInputTypes.DaliStdInputAbsolute)
            {
                return "AbsoluteInput";
            }

            if (deviceType == DaliStdInputTypes.DaliStdInputLightSensor)
            {
                return "LightSensor";
            }

            if (deviceType == DaliStdInputTypes.DaliStdInputOccupancySensor)
            {
                return "OccupancySensor";
            }

            if (deviceType == DaliStdInputTypes.DaliStdInputPushButton)
            {
                return "PushButton";
            }

            return string.Empty;
        }

        /// <summary>
        /// Unmatches every DALI system device whose stored address names this line, whatever its
        /// protocol or short address.
        /// </summary>
        private void UnMatchAllDevicesByLine(Guid lineId)
        {
            foreach (var systemDevice in DaliDevices)
            {
                if (!Torverex.Devices.Interfaces.Dali.DaliTypes.IsDaliDevice(systemDevice))
                {
                    continue;
                }

                var busInterface = systemDevice.FindSoleInterface(DaliLineInputBusInterface.Type);
                if (busInterface == null)
                {
                    continue;
                }

                var deviceAddress = busInterface.GetAttributeValue(DaliLineInputBusInterface.AttributeDeviceAddress);
                if (deviceAddress.LineEngineId != lineId)
                {
                    continue;
                }

                UnMatchDevice(systemDevice);
            }
        }

        /// <summary>
        /// Forced end after two minutes. Reset sets the counter to 0, so the check always ends the
        /// cycle and raises EndDaliModelInitialize, even if devices are still pending or the cycle
        /// had already ended at -1. This runs on a thread-pool thread.
        /// </summary>
        private void HandleWaitingMassInitializingTimeoutElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            ResetWaitingForMassInitializingDeviceCounter();
            CheckWaitingForMassInitializingDeviceCounterForZero();
        }

        private void FireBeginDaliModelInitialize()
        {
            _logbook.Info("Begin Initialize DALI devices from Model");
            BeginDaliModelInitialize?.Invoke(this, EventArgs.Empty);
        }

        private void FireEndDaliModelInitialize()
        {
            _logbook.Info("End Initialize DALI devices from Model");
            EndDaliModelInitialize?.Invoke(this, EventArgs.Empty);
        }

        private void HandlePrepareLoad(object sender, EventArgs eventArgs)
        {
            // Turning the flag off before a show load raises BeginDaliModelInitialize through the
            // DoUpdateMemberInGroups setter.
            this.DoUpdateMemberInGroups = false;
        }

        private void HandleFinishLoad(object sender, EventArgs eventArgs)
        {
            // After loading, the cycle ends at once only if no device is pending; otherwise device
            // reports or the timeout end it.
            CheckWaitingForMassInitializingDeviceCounterForZero();
        }

        private void HandleExternalLineOnDeviceStateChanged(object sender, Torverex.Devices.Interfaces.Dali.DaliDeviceStateEventArgs eventArgs)
        {
            this.OnDeviceStateChanged(eventArgs);
        }

        /// <summary>
        /// Re-subscribes from scratch, so every current group has exactly one NameChanged handler
        /// and removed groups have none.
        /// </summary>
        private void OnLayoutModelGroupListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UnregisterLayoutModelGroupListChangedEvents();
            RegisterLayoutModelGroupListChangedEvents();
        }

        private void UnregisterLayoutModelGroupListChangedEvents()
        {
            foreach (var layout in _lastRegisteredLayoutGroups)
            {
                layout.NameChanged -= this.OnLayoutModelGroupNameChanged;
            }

            _lastRegisteredLayoutGroups.Clear();
        }

        private void OnVirtualGroupIsInitialized(object sender, Guid groupId)
        {
            // Passes on the DaliManager's sender, not this object.
            VirtualGroupAllBallastsReady?.Invoke(sender, groupId);
        }

        private void OnLayoutModelGroupNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            // The sender is cast directly. Only ballast-class groups rename their virtual group.
            var group = (LayoutGroup)sender;
            if (group == null)
            {
                return;
            }

            if (group.FunctionClass != DaliBallastFuncSpec.Class)
            {
                return;
            }

            _daliManager.UpdateVirtualGroupDisplayName(group.ID, e.NewValue);
        }

        /// <summary>
        /// Two attribute changes are handled. A ballast's name renames its virtual device, and a
        /// change of a line bus's input type goes to UpdateDaliLineInputType.
        /// </summary>
        private void OnSystemModelAttributeChanged(object sender, AttributeEventArgs e)
        {
            var attributeOwnerType = e.Attribute.Owner.Type;
            var descriptor = e.Attribute.Descriptor;
            if (attributeOwnerType == DaliBallastType.DaliBallast
                && descriptor == e.Attribute.Owner.NameAttributeDescriptor)
            {
                _daliManager.UpdateVirtualDeviceDisplayName(e.Attribute.Owner.ID,
                    (string)e.Attribute.GetValue());
                return;
            }

            if (attributeOwnerType == DaliLineBus.Type
                && descriptor == DaliLineBus.AttributeLineInputType)
            {
                UpdateDaliLineInputType(e.Attribute.Owner.ID, (DaliLineInputType)e.Attribute.GetValue());
            }
        }

        private void OnManagerStateChanged(object sender, DaliManager.DaliManagerState e)
        {
            // Every state other than Ready is reported as Initializing, and no progress values are
            // given.
            FireDaliManagerStateChanged(e == DaliManager.DaliManagerState.Ready
                ? DaliManagerStateProgress.ManagerState.Ready
                : DaliManagerStateProgress.ManagerState.Initializing);
        }

        private void FireDaliManagerStateChanged(DaliManagerStateProgress.ManagerState state)
        {
            DaliManagerStateChanged?.Invoke(this, new DaliManagerStateProgress(state));
        }

        private void OnAddedDaliInterface(object sender, ValueEventArgs<IDaliInterface> e)
        {
            AddDaliInterface(e.Value);
        }

        private void OnRemovedDaliInterface(object sender, ValueEventArgs<IDaliInterface> e)
        {
            RemoveDaliInterface(e.Value);
        }

        /// <summary>
        /// Acts only when the line exists and the type really changes. The opposite of the new type
        /// is passed on and RemoveAllInputDevices maps it again. So switching to DaliInput removes
        /// devices with the DaliInput protocol, and switching to any other type removes those with
        /// the SyrovioInput protocol. The new type is stored after the removal.
        /// </summary>
        private void UpdateDaliLineInputType(Guid lineId, DaliLineInputType lineInputType)
        {
            var externalDaliLine = GetDaliLine(lineId);
            if (externalDaliLine != null && externalDaliLine.LineInputType != lineInputType)
            {
                RemoveAllInputDevices(externalDaliLine, lineInputType == DaliLineInputType.DaliInput ? DaliLineInputType.SyrovioInput : DaliLineInputType.DaliInput);
                externalDaliLine.LineInputType = lineInputType;
            }
        }

        /// <summary>
        /// Creates the virtual group for a new ballast-class channel group and sets its members.
        /// Unlike GroupChanged, it raises no DaliGroupMemberChanged.
        /// </summary>
        private void GroupCreated(object sender, ChannelGroupEventArgs channelGroupEventArgs)
        {
            ChannelGroupSpec chgs = channelGroupEventArgs.Group;

            if (chgs.FunctionClass == DaliBallastFuncSpec.Class)
            {
                // Add virtual group.
                _daliManager.AddVirtualGroup(chgs.Id, chgs.Name, DoUpdateMemberInGroups);

                var members = new HashSet<Guid>();
                foreach (var func in chgs.Items)
                {
                    var ballastFunc = (DeviceFunction)func;
                    members.Add(ballastFunc.BusInterface.Device.ID);
                }
                _daliManager.UpdateVirtualGroupMembers(chgs.Id, members, DoUpdateMemberInGroups);
            }
        }

        private void GroupDeleted(object sender, ChannelGroupEventArgs channelGroupEventArgs)
        {
            // Channel groups of other function classes are ignored.
            ChannelGroupSpec chgs = channelGroupEventArgs.Group;

            if (chgs.FunctionClass == DaliBallastFuncSpec.Class)
            {
                // Remove virtual group.
                _daliManager.RemoveVirtualGroup(chgs.Id, DoUpdateMemberInGroups);
            }
        }

        private void GroupChanged(object sender, ChannelGroupEventArgs channelGroupEventArgs)
        {
            // Members are replaced by the current device set, and then DaliGroupMemberChanged is
            // raised.
            ChannelGroupSpec chgs = channelGroupEventArgs.Group;

            if (chgs.FunctionClass == DaliBallastFuncSpec.Class)
            {
                // Adjust virtual group members.
                var members = new HashSet<Guid>();
                foreach (var func in chgs.Items)
                {
                    var ballastFunc = (DeviceFunction)func;
                    members.Add(ballastFunc.BusInterface.Device.ID);
                }
                _daliManager.UpdateVirtualGroupMembers(chgs.Id, members, DoUpdateMemberInGroups);
                DaliGroupMemberChanged?.Invoke(this, new GroupMemberEventArgs(chgs.Id));
            }
        }
        #endregion

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through IExternalDaliManager.
        /// It returns false for a null configuration, a short address of 64 or more (0 to 63 are
        /// accepted) or an unknown line, and true otherwise. Ballast configurations are accepted
        /// without any action, and other device types throw ArgumentOutOfRangeException.
        /// </summary>
        bool IExternalDaliManager.AssignLineDeviceConfiguration(Guid lineId, byte shortAddress, Torverex.Contracts.Dali.IDaliDeviceConfiguration configuration)
        {
            if (configuration == null)
            {
                return false;
            }

            if (shortAddress >= 64)
            {
                return false;
            }

            var externalDaliLine = this.GetDaliLine(lineId);
            if (externalDaliLine == null)
            {
                return false;
            }
            var configurationInternal = configuration as IDaliDeviceConfigurationInternal;

            switch (configuration.DeviceType)
            {
                case Torverex.Contracts.Dali.DaliDeviceTypes.Ballast:
                    break;
                case Torverex.Contracts.Dali.DaliDeviceTypes.Input:
                    var inputConfig = configuration as Torverex.Contracts.Dali.IDaliInputConfiguration;
                    if (inputConfig != null)
                    {
                        var daliConfig = configuration as Torverex.Dali.DaliDeviceConfiguration;
                        // AssignMemoryBanks runs only when the configuration is the concrete
                        // DaliDeviceConfiguration.
                        daliConfig?.AssignMemoryBanks();

                        var properties = new List<DaliKeyValuePair>();
                        if (configurationInternal != null)
                        {
                            foreach (var entry in configurationInternal.Properties)
                            {
                                properties.Add(new DaliKeyValuePair(entry.Key, entry.Value));
                            }
                        }

                        // Instance numbers follow list position and are counted even for unknown
                        // instance types, which leave a gap. Example: [PushButton, unknown,
                        // LightSensor] gives instances 0 and 2.
                        byte instanceNo = 0;
                        var instances = new Dictionary<byte, Tuple<Torverex.Devices.Contracts.Internal.Dali.Engine.DaliInputInstanceType, Guid>>();
                        foreach (var instance in inputConfig.Instances)
                        {
                            switch (instance)
                            {
                                case Torverex.Contracts.Dali.InputInstanceTypes.Generic:
                                    instances[instanceNo] = new Tuple<Torverex.Devices.Contracts.Internal.Dali.Engine.DaliInputInstanceType, Guid>(
                                        Torverex.Devices.Contracts.Internal.Dali.Engine.DaliInputInstanceType.Generic, Guid.Empty);
                                    break;
                                case Torverex.Contracts.Dali.InputInstanceTypes.PushButton:
                                    instances[instanceNo] = new Tuple<Torverex.Devices.Contracts.Internal.Dali.Engine.DaliInputInstanceType, Guid>(
                                        Torverex.Devices.Contracts.Internal.Dali.Engine.DaliInputInstanceType.PushButton, Guid.Empty);
                                    break;
                                case Torverex.Contracts.Dali.InputInstanceTypes.AbsoluteInput:
                                    instances[instanceNo] = new Tuple<Torverex.Devices.Contracts.Internal.Dali.Engine.DaliInputInstanceType, Guid>(
                                        Torverex.Devices.Contracts.Internal.Dali.Engine.DaliInputInstanceType.AbsoluteInput, Guid.Empty);
                                    break;
                                case Torverex.Contracts.Dali.InputInstanceTypes.LightSensor:
                                    instances[instanceNo] = new Tuple<Torverex.Devices.Contracts.Internal.Dali.Engine.DaliInputInstanceType, Guid>(
                                        Torverex.Devices.Contracts.Internal.Dali.Engine.DaliInputInstanceType.LightSensor, Guid.Empty);
                                    break;
                                case Torverex.Contracts.Dali.InputInstanceTypes.OccupancySensor:
                                    instances[instanceNo] = new Tuple<Torverex.Devices.Contracts.Internal.Dali.Engine.DaliInputInstanceType, Guid>(
                                        Torverex.Devices.Contracts.Internal.Dali.Engine.DaliInputInstanceType.OccupancySensor, Guid.Empty);
                                    break;
                            }

                            instanceNo++;
                        }

                        // Assigned as a standard input under the DaliInput protocol, with instance
                        // 0xFF standing for the device as a whole. An input configuration that is
                        // not an IDaliInputConfiguration assigns nothing but still returns true.
                        externalDaliLine.LineEngine.AssignDeviceConfig(DaliProtocolType.DaliInput, shortAddress, 0xFF, Guid.Empty,
                            Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType.StdInput, instances, properties);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return true;
        }

        #region nested types
        /// <summary>
        /// Immutable payload of DaliManagerStateChanged. This class raises it only through the
        /// state-only constructor, so Progress, Minimum and Maximum are 0 in every event it sends.
        /// </summary>
        public class DaliManagerStateProgress
        {
            #region nested types
            public enum ManagerState
            {
                Ready,
                Initializing,
            }
            #endregion

            #region const fields
            public readonly double Minimum;

            public readonly double Maximum;

            public readonly double Progress;

            public readonly ManagerState State;
            #endregion

            #region constructor
            public DaliManagerStateProgress(ManagerState state, double progress, double minimum, double maximum)
            {
                this.State = state;
                this.Progress = progress;
                this.Minimum = minimum;
                this.Maximum = maximum;
            }

            public DaliManagerStateProgress(ManagerState state)
                : this(state, 0, 0, 0)
            {
            }

            /// <summary>
            /// Copies all four values from another instance.
            /// </summary>
            public DaliManagerStateProgress(DaliManagerStateProgress source)
                : this(source.State, source.Progress, source.Minimum, source.Maximum)
            {
            }
            #endregion
        }
        #endregion
    }
}
