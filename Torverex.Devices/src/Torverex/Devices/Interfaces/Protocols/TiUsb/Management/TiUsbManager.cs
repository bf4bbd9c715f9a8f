/*
 * Manages a USB interface driver reached through a COM object: opening that object, listening for
 * its events, opening the attached devices and publishing them to the devices manager as live
 * devices. Outgoing work runs on a worker thread that sends the latest DMX frame, the RDM jobs for
 * two ports and a bounded queue of other commands. Answers are executed in order on a second
 * thread. A third, polling thread asks each registered device for its dry‑contact input state.
 * Enable, Disable and Restart build and tear down this state in a fixed order, and a 10‑second
 * timer re‑enables the manager after it has been shut down because of a failure. Status text pages
 * mirror cached counters, and those counters are refreshed whenever the devices manager reports a
 * change to its interfaces.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using Torverex.Base.Collections;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Torverex.Devices.Interfaces.Rdm;
using log4net;
using Microsoft.Win32;
using SympholightCore.TiUsb.Interop;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// Owns one COM interface instance at a time, plus the devices opened through it. IsEnabled is
    /// simply whether that instance exists.
    /// </summary>
    public class TiUsbManager : IDisposable
    {
        public static int PortCount;

        /// <summary>
        /// Fixed size of the RDM job array. Port indexes outside 0..1 are ignored by the job
        /// setters and getters.
        /// </summary>
        private const int RdmPortCount = 2;

        private readonly IDevicesManager _devicesManager;
        /// <summary>
        /// Maps registered system devices to their USB devices. It is locked on itself because the
        /// polling thread walks it while registration calls change it.
        /// </summary>
        private readonly Dictionary<ISystemDevice, LceDevice> _systemDevices = new Dictionary<ISystemDevice, LceDevice>();
        private readonly string _tiUsbDriverAssemblyVersion;
        /// <summary>
        /// Known devices keyed by identifier. Entries survive a REMOVE event, so a later ADD for
        /// the same serial reuses the existing object.
        /// </summary>
        private readonly Dictionary<string, LceDevice> _devices = new Dictionary<string, LceDevice>();
        /// <summary>
        /// Last seen input/output word per device handle, used to suppress unchanged input updates.
        /// It is cleared each time the polling thread starts, so the first reading after a start is
        /// always forwarded.
        /// </summary>
        private readonly Dictionary<ulong, ushort> _digitalInputValues = new Dictionary<ulong, ushort>();
        private readonly ManualResetEvent _digitalInputSignal = new ManualResetEvent(false);
        private readonly TiUsbEventForwarder _eventSink;
        /// <summary>
        /// One descriptor instance shared by every device created here.
        /// </summary>
        private readonly StringPropertyDescriptor _propertyDescriptor = new StringPropertyDescriptor("HardwareSerial", PropertyAccess.ReadOnly, true, "Hardware serial", string.Empty);

        /// <summary>
        /// Commands and answers are buffered in limited queues created with the arguments 30 and
        /// true. Commands are drained by the prepare thread and answers by the answer thread.
        /// </summary>
        private readonly LimitedConcurrentQueue<TiUsbManagerComCommand> _delayedCommands;
        private readonly LimitedConcurrentQueue<TiUsbManagerComAnswer> _delayedAnswers;
        private readonly ManualResetEvent _commandSignal = new ManualResetEvent(false);
        private readonly ManualResetEvent _answerSignal = new ManualResetEvent(false);
        private readonly object _rdmJobsLock = new object();
        private readonly object _dmxJobLock = new object();
        /// <summary>
        /// Created with an infinite due time, so it stays idle until DoDisable arms it with
        /// 10‑second intervals.
        /// </summary>
        private readonly Timer _reEnableTimer;
        private readonly AutoResetEvent _autoResetEvent;
        private readonly ILog _log = LogManager.GetLogger(typeof(TiUsbManager));
        private readonly SympholightRdmManager _sympholightRdmManager;

        private IConnectionPoint _connectionPoint;
        private int _eventSinkCookie;
        private bool _isDisposed;
        /// <summary>
        /// Holds the current RDM job per port. Access goes only through the lock‑protected
        /// SetCurrentRdmComJob and GetCurrentRdmComJob.
        /// </summary>
        private readonly RdmOutInComJob[] _rdmOutInJobs = new RdmOutInComJob[RdmPortCount];
        /// <summary>
        /// Last values passed to the status setters. Enable and Restart replay them onto freshly
        /// created pages, so values set while disabled are not lost.
        /// </summary>
        private List<CommonDeviceInfo> _sympholights = new List<CommonDeviceInfo>();
        private List<CommonDeviceInfo> _visibleSympholights = new List<CommonDeviceInfo>();
        private int _endpointsCount;
        private float _outputFps;
        private float _previewFps;
        private int _onlineCount;
        private int _devicesCount;
        private int _devicesOfflineCount;
        private string _showName;
        private DisplayPage _bindingDeviceInfo;
        private DisplayPage _bindingDeviceStates;
        private DisplayPage _bindingOutputStats;
        private DisplayPage _bindingShowInfo;
        private DisplayPage _bindingSympholights;
        private Thread _inputListeningThread;
        /// <summary>
        /// Keeps the polling loop running while true. StopDigitalInputListening clears it and then
        /// joins the thread.
        /// </summary>
        private volatile bool _continueDryingContactInputListening;
        private Thread _prepareComDataThread;
        /// <summary>
        /// Inverted flag: the prepare loop runs while this is false. Setting it to true asks the
        /// loop to end.
        /// </summary>
        private volatile bool _prepareComDataListeningFlag;
        private Thread _eventHandlingThread;
        /// <summary>
        /// Inverted flag like the prepare flag: true stops the answer loop.
        /// </summary>
        private volatile bool _continueEventHandling;
        private DmxOutComJob _dmxJob;
        /// <summary>
        /// Last input state processed by SetDigitalInputs, whether or not it was forwarded.
        /// </summary>
        internal DigitalInputState CurrentDigitalInput;

        public TiUsbManager(IDevicesManager devicesManager, SympholightRdmManager sympholightRdmManager)
        {
            _devicesManager = devicesManager;
            _sympholightRdmManager = sympholightRdmManager;

            CurrentDigitalInput = new DigitalInputState(0, 0, 0);
            // Both queues are created before the event sink and schedulers, so any event arriving
            // later has somewhere to be queued.
            _delayedCommands = new LimitedConcurrentQueue<TiUsbManagerComCommand>(30, true);
            _delayedAnswers = new LimitedConcurrentQueue<TiUsbManagerComAnswer>(30, true);

            // The sink wraps a private handler that forwards COM callbacks to OnServiceShutdown
            // and OnUsbDeviceChange on this instance.
            _eventSink = new TiUsbEventForwarder(new ManagementEvents(this));
            DmxScheduler = new TiUsbDmxScheduler(this, 8192);
            RdmScheduler = new TiUsbRdmScheduler(this);

            _tiUsbDriverAssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            devicesManager.InterfacesChanged += DevicesManagerInterfacesChanged;

            // Builds the initial device list and device counters once, before any change event has
            // been raised.
            DevicesManagerInterfacesChanged(null, null);

            _autoResetEvent = new AutoResetEvent(false);
            // The timer gets an infinite due time and a 10000 ms period, so it does not fire until
            // Change is called. The reset event is only handed over as the callback state.
            _reEnableTimer = new Timer(DelayedEnable, _autoResetEvent, Timeout.Infinite, 10000);
            _autoResetEvent.Reset();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Stops all three worker threads before disposing the COM interface, schedulers and wait
        /// handles, because those threads wait on and signal these handles. A second call does
        /// nothing because of _isDisposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    StopDigitalInputListening();
                    StopDelayedAnswerSender();
                    StopPrepareComDataThread();
                    if (ComInterface != null)
                    {
                        ComInterface.Dispose();
                        ComInterface = null;
                    }
                    _devicesManager.InterfacesChanged -= DevicesManagerInterfacesChanged;
                    DmxScheduler.Dispose();
                    RdmScheduler.Dispose();
                    _autoResetEvent.Dispose();
                    _reEnableTimer.Dispose();
                    _digitalInputSignal.Dispose();
                    _commandSignal.Dispose();
                    _answerSignal.Dispose();
                }
                _isDisposed = true;
            }
        }

        #region Properties

        /// <summary>
        /// Every public entry point keys off this check. DestroyComInterface sets ComInterface to
        /// null, which is what makes the manager count as disabled.
        /// </summary>
        public bool IsEnabled => ComInterface != null;

        internal TiUsbComInterface ComInterface { get; private set; }

        internal TiUsbDmxScheduler DmxScheduler { get; }

        internal TiUsbRdmScheduler RdmScheduler { get; }

        internal ILog Log => _log;

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false on any non‑NT platform. On Windows it returns true only when the driver
        /// interface registry key exists under HKLM.
        /// </summary>
        public static bool IsServiceAvailable()
        {
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
                return false;

            // A 64‑bit process looks under WOW6432Node, which is the registry view where 32‑bit
            // registrations are kept.
            string topLevelKey = System.Environment.Is64BitProcess
                ? @"SOFTWARE\WOW6432Node\Sympholight Core\SympholightTiUsbDrvInterface"
                : @"SOFTWARE\Sympholight Core\SympholightTiUsbDrvInterface";

            using (RegistryKey registerKey = Registry.LocalMachine.OpenSubKey(topLevelKey))
            {
                return registerKey != null;
            }
        }

        /// <summary>
        /// Creates the COM object, subscribes to its events, starts the worker threads and opens
        /// every device the driver reports. Any exception rolls everything back through Disable.
        /// isRestart is true only when called from DelayedEnable, where RDM port states are pushed
        /// again for each device.
        /// </summary>
        public void Enable(bool isRestart)
        {
            if (IsEnabled)
                return;

            try
            {
                // The constructor receives whether the registry key is present, so it can be built
                // even when the service is not registered.
                ComInterface = new TiUsbComInterface(IsServiceAvailable());
                IConnectionPointContainer connectionContainer = (IConnectionPointContainer)ComInterface;

                if (connectionContainer != null)
                {
                    Guid interfaceId = typeof(ITorverexTiUsbEvent).GUID;
                    connectionContainer.FindConnectionPoint(ref interfaceId, out _connectionPoint);
                }

                // Advise registers the event sink and returns a cookie. DestroyComInterface later
                // passes that cookie to Unadvise, and a cookie of 0 is treated as "not advised".
                _connectionPoint?.Advise(_eventSink, out _eventSinkCookie);
                Log.Info("EInsertAtBlockTiUsbManagerNotification ADVISED");

                if (ComInterface != null)
                {
                    // The prepare and answer threads are started before the devices are opened, so
                    // commands queued while devices are being added are processed.
                    StartPrepareComDataThread();
                    ToStartDelayedAnswerSender();
                    ComInterface.DevGetDeviceCount(out int numDevices);
                    // Devices are opened by index 0..numDevices‑1. A device that fails to open is
                    // logged inside CreateDeviceFromPos and skipped, and the loop continues.
                    for (int i = 0; i < numDevices; i++)
                    {
                        LceDevice device = CreateDeviceFromPos(i);
                        if (device != null)
                        {
                            _devices[device.Identifier] = device;
                            Log.Info($"MVncvaAddLiveDevice New Device Identifier: {device.Identifier}");
                            // Device type 1 is published as Lce2 and type 3 as Lce3. Any other
                            // type is kept in _devices but is not added as a live device.
                            switch (device.LceCallbackIndex)
                            {
                                case 1:
                                    _devicesManager.AddLiveDevice(device, TiUsbInterfaceTypes.Lce2);
                                    break;

                                case 3:
                                    _devicesManager.AddLiveDevice(device, TiUsbInterfaceTypes.Lce3);
                                    break;
                            }

                            if (isRestart)
                                UpdateRdmPortStates(device.Device);
                        }
                    }

                    // Creates the five status pages, one per page id. Their contents are filled by
                    // the setter calls that follow.
                    _bindingDeviceInfo = new DisplayPage(this, "requestDeviceInfo", new VisibleDevicesPage(), null);
                    _bindingDeviceStates = new DisplayPage(this, "requestDmxStats", new DevicesOverviewPage(), null);
                    _bindingOutputStats = new DisplayPage(this, "requestInfo", new OutputStatsPage(), null);
                    _bindingShowInfo = new DisplayPage(this, "requestVisibleInterfaces", new ShowInfoPage(), null);
                    _bindingSympholights = new DisplayPage(this, "requestVisibleSympholights", new VisibleSympholightsPage(), null);
                }

                // Replays the cached values onto the new pages. Until the pages exist, the setters
                // only update the cached fields.
                UpdateInfo(_sympholights);
                SetVisibleSympholights(_visibleSympholights);
                SetDeviceStates(_devicesCount, _onlineCount, _devicesOfflineCount);
                SetOutputStats(_endpointsCount, _outputFps, _previewFps);
                SetShowInfo(_showName);
            }
            catch (Exception ex)
            {
                Log.Error("Enable_TiUsbManager", ex);
                Disable();
            }
        }

        /// <summary>
        /// Input listening is stopped even when the manager is already disabled, because
        /// RegisterSystemDevice can start it on its own.
        /// </summary>
        public void Disable()
        {
            StopDigitalInputListening();

            if (!IsEnabled)
                return;

            // Pages are deleted and cleared before the threads and COM object go away. After this,
            // the status setters only update the cached values.
            _bindingDeviceInfo?.Delete();
            _bindingDeviceStates?.Delete();
            _bindingOutputStats?.Delete();
            _bindingShowInfo?.Delete();
            _bindingSympholights?.Delete();
            _bindingDeviceInfo = null;
            _bindingDeviceStates = null;
            _bindingOutputStats = null;
            _bindingShowInfo = null;
            _bindingSympholights = null;

            // Order matters: the threads that call into ComInterface are stopped before
            // DestroyComInterface closes the device handles and releases the object.
            StopDelayedAnswerSender();
            StopPrepareComDataThread();
            DestroyComInterface();

            // Every known device is removed from the devices manager and then forgotten. A later
            // Enable re‑enumerates them from the driver.
            foreach (LceDevice device in _devices.Values)
            {
                _devicesManager.RemoveLiveDevice(device);
            }
            _devices.Clear();

            Log.Info("MVncvaTiUsbDeviceDisabled");
        }

        /// <summary>
        /// When disabled this falls back to Enable(false). Otherwise it replaces the COM object
        /// while keeping _devices, reopening each known device by serial number. The prepare and
        /// answer threads are neither stopped nor restarted here.
        /// </summary>
        public void Restart()
        {
            if (!IsEnabled)
            {
                Enable(false);
                return;
            }

            // Devices are removed from the devices manager but kept in _devices, because the
            // reopen loop below iterates over them.
            StopDigitalInputListening();
            DestroyComInterface();

            foreach (LceDevice device in _devices.Values)
            {
                _devicesManager.RemoveLiveDevice(device);
            }

            try
            {
                ComInterface = new TiUsbComInterface(IsServiceAvailable());
                IConnectionPointContainer connectionContainer = (IConnectionPointContainer)ComInterface;

                if (connectionContainer != null)
                {
                    Guid interfaceId = typeof(ITorverexTiUsbEvent).GUID;
                    connectionContainer.FindConnectionPoint(ref interfaceId, out _connectionPoint);
                }

                _connectionPoint?.Advise(_eventSink, out _eventSinkCookie);

                if (ComInterface != null)
                {
                    // Each device is reopened on its own inside a try block. A serial that no
                    // longer opens is logged, and that device stays removed from the devices
                    // manager.
                    foreach (KeyValuePair<string, LceDevice> deviceInfo in _devices)
                    {
                        try
                        {
                            string serial = deviceInfo.Key;
                            LceDevice device = deviceInfo.Value;
                            ulong handle;

                            // The driver returns a new handle, which replaces the old one through
                            // SetOnline. Handles from the destroyed COM object are no longer used.
                            ComInterface.DevOpenDeviceBySerialNo(ref serial, 1, out handle);

                            ComInterface.DevGetDeviceType(ref handle, out uint deviceType);

                            device.SetOnline(true, handle);

                            switch (deviceType)
                            {
                                case 1:
                                    _devicesManager.AddLiveDevice(device, TiUsbInterfaceTypes.Lce2);
                                    break;

                                case 3:
                                    _devicesManager.AddLiveDevice(device, TiUsbInterfaceTypes.Lce3);
                                    break;
                            }

                            Log.Info($"MVncvaTiUsbDevice Device {device.Identifier} OPENED");
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"MVncvaErrorOpeningDevice Error opening device with serial {deviceInfo.Key}", ex);
                        }
                    }
                }
                else
                {
                    // Reaching this path makes the catch below run Disable, leaving the manager
                    // fully disabled.
                    throw new Exception();
                }

                // Same replay of cached status values as in Enable. The pages created by the first
                // Enable are still present because Restart does not delete them.
                UpdateInfo(_sympholights);
                SetVisibleSympholights(_visibleSympholights);
                SetDeviceStates(_devicesCount, _onlineCount, _devicesOfflineCount);
                SetOutputStats(_endpointsCount, _outputFps, _previewFps);
                SetShowInfo(_showName);
                Log.Info("EInsertAtBlockTiUsbManagerNotification ADVISED");
            }
            catch (Exception ex)
            {
                Log.Error("Enable_TiUsbManager", ex);
                Disable();
            }
        }

        /// <summary>
        /// Replaces the job for one port under the lock, then wakes the prepare thread so the new
        /// request is picked up without waiting for its 1‑second timeout. Passing null clears the
        /// port.
        /// </summary>
        public void SetCurrentRdmComJob(RdmOutInComJob rdmJob, int portIndex)
        {
            if (portIndex < 0 || portIndex >= RdmPortCount)
                return;

            lock (_rdmJobsLock)
            {
                _rdmOutInJobs[portIndex] = rdmJob;
            }
            _commandSignal.Set();
        }

        /// <summary>
        /// Returns the port's job without clearing it. The job stays until it expires or is
        /// replaced.
        /// </summary>
        public RdmOutInComJob GetCurrentRdmComJob(int portIndex)
        {
            if (portIndex < 0 || portIndex >= RdmPortCount)
                return null;

            lock (_rdmJobsLock)
            {
                return _rdmOutInJobs[portIndex];
            }
        }

        /// <summary>
        /// Only the newest DMX job is kept: an unsent job is overwritten rather than queued. While
        /// the programmer is running, the pending job is cleared instead.
        /// </summary>
        public void SetCurrentDmxOutComJob(DmxOutComJob dmxJob)
        {
            if (ComInterface.IsProgrammerRunning)
                dmxJob = null;

            lock (_dmxJobLock)
            {
                _dmxJob = dmxJob;
            }
            _commandSignal.Set();
        }

        /// <summary>
        /// Takes the job and clears the slot in one locked step, so each DMX job is sent at most
        /// once.
        /// </summary>
        public DmxOutComJob FetchCurrentDmxComJob()
        {
            lock (_dmxJobLock)
            {
                DmxOutComJob job = _dmxJob;
                _dmxJob = null;

                return job;
            }
        }

        /// <summary>
        /// Always updates the cached values, and pushes them to the output statistics page only
        /// when that page exists, that is, while enabled.
        /// </summary>
        public void SetOutputStats(int endpointsCount, float outputFps, float previewFps)
        {
            _endpointsCount = endpointsCount;
            _outputFps = outputFps;
            _previewFps = previewFps;
            if (_bindingOutputStats != null)
            {
                OutputStatsPage kry = _bindingOutputStats.GetContentProvider<OutputStatsPage>();
                kry.EndpointsCount = endpointsCount;
                kry.OutputFps = outputFps;
                kry.PreviewFps = previewFps;
                _bindingOutputStats.UpdateDisplayText();
            }
        }

        /// <summary>
        /// Rebuilds the child pages from scratch: it clears the existing children and creates one
        /// per entry. Child ids are the parent PageId, a colon and the index, so entry 2 gets
        /// "&lt;PageId&gt;:2".
        /// </summary>
        public void SetVisibleSympholights(List<CommonDeviceInfo> instances)
        {
            _visibleSympholights = instances;
            if (_bindingSympholights != null)
            {
                _bindingSympholights.GetContentProvider<VisibleSympholightsPage>().InstanceCount = instances.Count;
                _bindingSympholights.UpdateDisplayText();
                _bindingSympholights.ClearChildren();
                for (int i = 0; i < instances.Count; i++)
                {
                    var deviceInfo = instances[i];
                    var tempBindung = new DisplayPage(this, $"{_bindingSympholights.PageId}:{i}", deviceInfo, _bindingSympholights);
                }
            }
        }

        /// <summary>
        /// The page also shows this assembly's version, read once in the constructor.
        /// </summary>
        public void SetShowInfo(string showName)
        {
            _showName = showName;
            if (_bindingShowInfo != null)
            {
                ShowInfoPage kry = _bindingShowInfo.GetContentProvider<ShowInfoPage>();
                kry.VersionInfo = _tiUsbDriverAssemblyVersion;
                kry.ShowName = showName;
                _bindingShowInfo.UpdateDisplayText();
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Silently drops null commands, and drops every command while disabled or while the
        /// programmer is running.
        /// </summary>
        internal void EnqueueComCommand(TiUsbManagerComCommand command)
        {
            if (command == null)
                return;

            if (ComInterface == null)
                return;

            if (ComInterface.IsProgrammerRunning)
                return;

            // The queue is limited, so enqueueing into a full queue relies on the queue's own
            // limit handling. Setting the signal wakes the prepare thread immediately.
            _delayedCommands.EnqueueAndCountLimitationRemovedObjects(command);
            _commandSignal.Set();
        }

        /// <summary>
        /// Unlike commands, answers are accepted even while disabled. The answer thread executes
        /// them in arrival order.
        /// </summary>
        internal void EnqueueComAnswer(TiUsbManagerComAnswer answer)
        {
            if (answer == null)
                return;

            _delayedAnswers.EnqueueAndCountLimitationRemovedObjects(answer);
            _answerSignal.Set();
        }

        /// <summary>
        /// Registering any device starts input polling and enables both schedulers. Repeated
        /// registrations do not start a second thread, because StartDigitalInputListening checks
        /// the running flag.
        /// </summary>
        internal void RegisterSystemDevice(ISystemDevice device, LceDevice tiUsbDevice)
        {
            if (device == null || tiUsbDevice == null)
                return;

            lock (_systemDevices)
            {
                _systemDevices[device] = tiUsbDevice;
            }
            StartDigitalInputListening();
        }

        /// <summary>
        /// Polling and the schedulers are stopped only when the last registered device is removed.
        /// </summary>
        internal void UnRegisterSystemDevice(ISystemDevice device)
        {
            bool hasNoMoreDevices;
            lock (_systemDevices)
            {
                _systemDevices.Remove(device);
                hasNoMoreDevices = _systemDevices.Count == 0;
            }

            if (hasNoMoreDevices)
                StopDigitalInputListening();
        }

        /// <summary>
        /// Consumes the caller's list from the front until it is empty. For example, handle 7 was
        /// stored as 3: a new value of 3 is skipped, while a value of 1 is stored and forwarded. A
        /// handle seen for the first time is always forwarded.
        /// </summary>
        internal void SetDigitalInputs(List<DigitalInputState> values)
        {
            while (values.Count > 0)
            {
                DigitalInputState item = values[0];

                bool sendUpdateToFrontEnd = false;
                if (_digitalInputValues.TryGetValue(item.Handle, out ushort oldInOut))
                {
                    if (oldInOut != item.OldInAndOutput)
                        sendUpdateToFrontEnd = true;
                }
                else
                {
                    sendUpdateToFrontEnd = true;
                }

                // The stored value is updated even when nothing is forwarded, so the next
                // comparison uses the latest word.
                _digitalInputValues[item.Handle] = item.OldInAndOutput;

                CurrentDigitalInput = item;

                if (sendUpdateToFrontEnd)
                {
                    // Only devices registered through RegisterSystemDevice can receive input
                    // values. For an unknown handle the update is dropped.
                    LceDevice tDevice = GetDeviceByHandle(item.Handle);
                    tDevice?.CurrentDigitalInputInterface?.SetDigitalInputValues(item.OldInAndOutput, (int)item.NewIn);
                }

                values.RemoveAt(0);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// For output i of the system device, a port key "&lt;ID&gt;:&lt;i&gt;" is sent to the RDM
        /// manager as enabled or disabled. Outputs without the RDM attribute are skipped.
        /// </summary>
        private void UpdateRdmPortStates(ISystemDevice systemDevice)
        {
            List<IBusInterface> dmxOutputs = systemDevice.FindDmxOutputs();
            for (int i = 0; i < dmxOutputs.Count; i++)
            {
                if (dmxOutputs[i].TryGetAttributeValue<bool>(DmxMasterBusInterface.AttributeIsRdmEnabled, out bool isRdmEnabled))
                {
                    if (isRdmEnabled)
                        _sympholightRdmManager.OnPortEnabledRdm($"{systemDevice.ID}:{i}");
                    else
                        _sympholightRdmManager.OnPortDisabledRdm($"{systemDevice.ID}:{i}");
                }
            }
        }

        #region DelayedEnable

        /// <summary>
        /// Used after command failures and service shutdown. It disables when needed and arms the
        /// timer, so DelayedEnable is attempted 10 s later and every 10 s after that.
        /// </summary>
        private void DoDisable()
        {
            if (IsEnabled)
                Disable();

            Log.Info("CouldNotConfigureTiUsbDevice");
            _reEnableTimer.Change(10000, 10000);
        }

        /// <summary>
        /// Timer callback. It does nothing while the service key is missing or the manager is
        /// already enabled, so the timer keeps firing every 10 s until an enable succeeds.
        /// </summary>
        private void DelayedEnable(object state)
        {
            if (!IsServiceAvailable() || IsEnabled)
                return;

            try
            {
                // The timer is paused during Enable so callbacks do not overlap with a slow
                // enable.
                _reEnableTimer.Change(Timeout.Infinite, 10000);
                _autoResetEvent.Reset();
                Enable(true);
                if (!IsEnabled)
                {
                    // Enable catches its own errors and calls Disable, so a failure shows up here
                    // only as IsEnabled being false. The timer is then re‑armed for another
                    // attempt.
                    _reEnableTimer.Change(10000, 10000);
                }
            }
            catch (Exception)
            {
                if (!IsEnabled)
                    DoDisable();
            }
        }

        #endregion

        #region DelayedAnswerSenderThread

        /// <summary>
        /// Any running answer thread is stopped first. The stop flag is then cleared, because Stop
        /// leaves it set to true and a new loop would otherwise exit at once.
        /// </summary>
        private void ToStartDelayedAnswerSender()
        {
            try
            {
                StopDelayedAnswerSender();
                _continueEventHandling = false;
                _eventHandlingThread = new Thread(DelayedAnswerSender)
                {
                    Name = "TiUsbManager delayed answer sender",
                    IsBackground = true
                };
                _eventHandlingThread.Start();
            }
            catch (Exception ex)
            {
                Log.Error($"Starting {_eventHandlingThread.Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Stops the answer thread. The signal is reset and the thread reference dropped in all
        /// cases, so a following start always creates a new thread.
        /// </summary>
        private void StopDelayedAnswerSender()
        {
            try
            {
                // Sets the stop flag and wakes the thread, then waits at most 50 ms. A thread
                // still busy in answer.Execute() may outlive this call.
                _continueEventHandling = true;
                _answerSignal?.Set();
                _eventHandlingThread?.Join(50);
            }
            catch (Exception)
            {
                _eventHandlingThread?.Abort();
            }
            finally
            {
                _answerSignal?.Reset();
                _eventHandlingThread = null;
            }
        }

        #endregion

        #region PrepareComDataThread

        /// <summary>
        /// Same restart pattern as the answer thread: stop, clear the inverted flag, then start a
        /// new background thread.
        /// </summary>
        private void StartPrepareComDataThread()
        {
            try
            {
                StopPrepareComDataThread();
                _prepareComDataListeningFlag = false;
                _prepareComDataThread = new Thread(PrepareComData)
                {
                    Name = "Prepare TiUsb device data",
                    IsBackground = true
                };
                _prepareComDataThread.Start();
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to start {_prepareComDataThread.Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// The signal is set before the flag here, so a thread sleeping in WaitOne wakes, sees the
        /// flag and leaves. The join waits at most 50 ms.
        /// </summary>
        private void StopPrepareComDataThread()
        {
            try
            {
                _commandSignal?.Set();
                _prepareComDataListeningFlag = true;
                _prepareComDataThread?.Join(50);
            }
            catch (Exception)
            {
                _prepareComDataThread?.Abort();
            }
            finally
            {
                _commandSignal?.Reset();
                _prepareComDataThread = null;
            }
        }

        #endregion

        #region EventLoop

        /// <summary>
        /// Runs until the stop flag is set. Each pass executes every queued answer and then sleeps
        /// until signalled, or for at most 3 s.
        /// </summary>
        private void DelayedAnswerSender()
        {
            while (!_continueEventHandling)
            {
                // The reset happens before draining, so an answer enqueued during the drain leaves
                // the signal set and the next wait returns at once.
                _answerSignal.Reset();
                // Get next event if available
                while (!_continueEventHandling && _delayedAnswers.TryDequeue(out TiUsbManagerComAnswer answer))
                {
                    answer.Execute();
                }

                if (!_continueEventHandling)
                    // Wait until either there's something left to do or 3s elapse
                    _answerSignal.WaitOne(3000);
            }
        }

        /// <summary>
        /// Exceptions from one pass are swallowed so the loop keeps serving. Each pass runs
        /// DelayedWork and then waits up to 1 s for _commandSignal.
        /// </summary>
        private void PrepareComData()
        {
            while (!_prepareComDataListeningFlag)
            {
                try
                {
                    // Preset the signal so that it will only block iff the queue is empty and no more stuff should be done.
                    _commandSignal.Reset();
                    if (_prepareComDataListeningFlag)
                        break;

                    DelayedWork();
                    // Wait if nothing to do.
                    if (!_prepareComDataListeningFlag)
                        _commandSignal.WaitOne(1000);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Interleaves work so the single jobs keep priority. For three queued commands, each pass
        /// sends any DMX/RDM jobs and then one queued command, leaving counts of 2, 1 and 0. At 0
        /// the single jobs are checked once more, and the loop ends.
        /// </summary>
        private void DelayedWork()
        {
            bool doWork = true;
            while (doWork)
            {
                // first take care of the single events
                DoSingleWork();

                // Check if there is still work to be done
                doWork = PrepareQueuedComData() > 0;

                // if no more work ist to be dispatched, we need to check if any single were received in the last run, if true => continue to work around
                if (!doWork)
                {
                    DoSingleWork();
                }
            }
        }

        /// <summary>
        /// A command that throws is logged and leads to DoDisable, which tears down the interface
        /// and arms the re‑enable timer.
        /// </summary>
        private void SendEventToPrimaryComDevices(TiUsbManagerComCommand tData)
        {
            try
            {
                tData?.Execute(this);
            }
            catch (Exception ex)
            {
                Log.Error($"Error while dispatching events to TiUsbDevices. Reason: {ex.Message} StackTrace: {ex.StackTrace}");
                DoDisable();
            }
        }

        /// <summary>
        /// Drains DMX, RDM out and RDM in jobs in priority order until none is left or the stop
        /// flag is set.
        /// </summary>
        private void DoSingleWork()
        {
            while (!_prepareComDataListeningFlag && DeQueueSingleComEvents(out TiUsbManagerComCommand tData))
            {
                // While the programmer is running, dequeued jobs are discarded rather than sent.
                if (!ComInterface.IsProgrammerRunning)
                {
                    SendEventToPrimaryComDevices(tData);
                }
            }
        }

        /// <summary>
        /// Sends at most one queued command per call and returns how many remain, which tells
        /// DelayedWork whether to loop again. When the programmer is running, the dequeued command
        /// is dropped without being sent.
        /// </summary>
        private int PrepareQueuedComData()
        {
            if (!_prepareComDataListeningFlag && _delayedCommands.TryDequeue(out TiUsbManagerComCommand tData))
            {
                if (ComInterface.IsProgrammerRunning)
                {
                    return _delayedCommands.Count;
                }

                SendEventToPrimaryComDevices(tData);
            }

            return _delayedCommands.Count;
        }

        /// <summary>
        /// Returns only the first available job in the order DMX, then RDM out, then RDM in read.
        /// DoSingleWork calls it repeatedly until all three are empty.
        /// </summary>
        private bool DeQueueSingleComEvents(out TiUsbManagerComCommand eData)
        {
            eData = null;

            // DMX data have first priority
            if (DoDmxData(out eData))
                return true;

            // RDM data have second priority
            if (DoRdmOutInData(out eData))
                return true;

            // read ahead rdm in is third priority
            if (DoReadRdmIn(out eData))
                return true;

            // no data to send
            return false;
        }

        /// <summary>
        /// Collects the unsent request of each port into one two‑port command. If only port 1 has a
        /// new request, port 0 gets an empty array and packet id 0. The handle comes from the last
        /// port that had a new job, and a handle of 0 means nothing is sent.
        /// </summary>
        private bool DoRdmOutInData(out TiUsbManagerComCommand eData)
        {
            eData = null;
            RdmRequest firstOut = null;
            RdmRequest secondOut = null;
            ulong handle = 0;
            for (int i = 0; i < RdmPortCount; i++)
            {
                RdmOutInComJob currentJob = GetCurrentRdmComJob(i);

                // did we already handle it? only use new requests
                if (currentJob == null || currentJob.IsRdmOutSent())
                    continue;

                // Called before the request is sent. The return value of IsRdmOutSent decides
                // whether the job is picked up again.
                currentJob.SetNextRdmInReadTime();

                handle = currentJob.RdmScheduler.TargetHandle;

                if (i == 0)
                    firstOut = currentJob._thisObject;
                else if (i == 1)
                    secondOut = currentJob._thisObject;
            }

            if (handle != 0 && (firstOut != null || secondOut != null))
            {
                eData = new DevSetRdmOutComCommand(handle,
                    firstOut != null ? firstOut.Data : new byte[0],
                    0,
                    firstOut?.PacketId ?? 0,
                    secondOut != null ? secondOut.Data : new byte[0],
                    1,
                    secondOut?.PacketId ?? 0);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a read command for the first port whose job is due. Expired jobs are removed
        /// along the way, and a job that is not yet due stays for a later pass.
        /// </summary>
        private bool DoReadRdmIn(out TiUsbManagerComCommand eData)
        {
            eData = null;
            for (int i = 0; i < RdmPortCount; i++)
            {
                RdmOutInComJob currentJob = GetCurrentRdmComJob(i);

                // if null continue
                if (currentJob == null)
                    continue;

                // if expired, remove
                if (currentJob.IsExpired())
                {
                    // Clearing through the setter also sets _commandSignal, so the prepare loop
                    // runs another pass instead of sleeping.
                    SetCurrentRdmComJob(null, i);
                    continue;
                }

                // if time to read job, read it
                if (currentJob.DoReadRdmIn())
                {
                    // Schedules the following read before this one is issued, so later passes skip
                    // the job until that time.
                    currentJob.SetNextRdmInReadTime();
                    eData = new DevGetRdmInComCommand(currentJob.RdmScheduler, currentJob.RdmScheduler.TargetHandle, (byte)i, currentJob._thisObject.PacketId);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Turns the pending DMX job, if any, into one command that carries both frames, with Dmx1
        /// on port 1 and Dmx2 on port 2.
        /// </summary>
        private bool DoDmxData(out TiUsbManagerComCommand eData)
        {
            eData = null;

            DmxOutComJob job = FetchCurrentDmxComJob();
            if (job != null)
            {
                eData = new DevSetDmxOutComCommand(job.TargetHandle, job.Dmx1, 1, job.Dmx2, 2);
                return true;
            }

            return false;
        }

        #endregion

        #endregion

        /// <summary>
        /// Unsubscribes from events first and then closes the handle of each online device. Close
        /// errors are logged at debug level so the remaining devices are still closed. Devices keep
        /// their online flag and handle values.
        /// </summary>
        private void DestroyComInterface()
        {
            if (_connectionPoint != null)
            {
                // Unregister for event notifications
                if (_eventSinkCookie != 0)
                {
                    _connectionPoint.Unadvise(_eventSinkCookie);
                }

                _eventSinkCookie = 0;
                _connectionPoint = null;
            }

            // Each handle is closed only when the device is online, because offline devices have
            // already had their handle closed or reset.
            foreach (var device in _devices.Values)
            {
                ulong handle = device.Handle;
                if (device.IsOnline)
                {
                    try
                    {
                        ComInterface.DevCloseDevice(ref handle);
                    }
                    catch (Exception ex)
                    {
                        Log.Debug($"Trying to close tidev handle {handle}", ex);
                    }
                }
            }

            ComInterface?.Dispose();
            ComInterface = null;
        }

        /// <summary>
        /// Stores the list and rebuilds the device info child pages, with ids formed as in
        /// SetVisibleSympholights.
        /// </summary>
        private void UpdateInfo(List<CommonDeviceInfo> info)
        {
            _sympholights = info;
            if (_bindingDeviceInfo != null)
            {
                _bindingDeviceInfo.GetContentProvider<VisibleDevicesPage>().DeviceCount = info.Count;
                _bindingDeviceInfo.UpdateDisplayText();
                _bindingDeviceInfo.ClearChildren();
                for (int i = 0; i < info.Count; i++)
                {
                    var deviceInfo = info[i];
                    var tempBindung = new DisplayPage(this, $"{_bindingDeviceInfo.PageId}:{i}", deviceInfo, _bindingDeviceInfo);
                }
            }
        }

        /// <summary>
        /// Caches the three counters and shows them on the overview page when it exists.
        /// </summary>
        private void SetDeviceStates(int devicesCount, int onlineCount, int offlineCount)
        {
            _devicesCount = devicesCount;
            _onlineCount = onlineCount;
            _devicesOfflineCount = offlineCount;
            if (_bindingDeviceStates != null)
            {
                DevicesOverviewPage kry = _bindingDeviceStates.GetContentProvider<DevicesOverviewPage>();
                kry.DevicesCount = devicesCount;
                kry.DevicesOnlineCount = onlineCount;
                kry.DevicesOfflineCount = offlineCount;
                _bindingDeviceStates.UpdateDisplayText();
            }
        }

        /// <summary>
        /// Returns null when disabled or when any driver call fails, so the caller can skip that
        /// index. The device is marked online with the handle that was just opened.
        /// </summary>
        private LceDevice CreateDeviceFromPos(int pos)
        {
            if (ComInterface == null)
                return null;

            try
            {
                ComInterface.DevOpenDeviceByIndex(pos, out ulong handle);
                ComInterface.DevGetDeviceSerialNo(ref handle, out string serial);
                ComInterface.DevGetDeviceType(ref handle, out uint id);
                // The initial input value is the dry‑contact state read at open time, or 0 when
                // the device has none.
                var device = new LceDevice(_devicesManager, this, serial, id, _propertyDescriptor, (int)GetDryContactState(ref handle));
                device.SetOnline(true, handle);

                return device;
            }
            catch (Exception ex)
            {
                Log.Error($"OpenDeviceFromPos {pos.ToString()}", ex);
                return null;
            }
        }

        /// <summary>
        /// Rejects device types other than 1 and 3 before calling the driver, matching the two
        /// types that can be published as live devices.
        /// </summary>
        private LceDevice CreateDeviceFromSerial(string serial, uint id)
        {
            if (ComInterface == null || (id != 1 && id != 3))
                return null;

            try
            {
                string serialNo = serial;
                ComInterface.DevOpenDeviceBySerialNo(ref serialNo, id, out ulong handle);

                var device = new LceDevice(_devicesManager, this, serial, id, _propertyDescriptor, (int)GetDryContactState(ref handle));
                device.SetOnline(true, handle);

                return device;
            }
            catch (Exception ex)
            {
                Log.Error($"Trying to open device with serial {serial}", ex);
                return null;
            }
        }

        /// <summary>
        /// Reads port 0 with count 1. Devices that report no dry contact yield 0, whatever state
        /// the driver returned.
        /// </summary>
        private uint GetDryContactState(ref ulong handle)
        {
            // check device if it has a dry contact
            ComInterface.DevGetDryContactIo(ref handle, 0, 1, out int dryContactPresent, out ushort _, out uint state);
            return dryContactPresent == 0 ? 0 : state;
        }

        // called by ManagementEvents
        private void OnServiceShutdown()
        {
            Log.Warn("TiUsbService needs to shut down because other instance started.");
            DoDisable();
        }

        /// <summary>
        /// Handles events only for device types 1 and 3, and ignores an empty serial. Change 1
        /// opens or reopens the device, change 2 closes it, and any other change value does
        /// nothing.
        /// </summary>
        private void OnUsbDeviceChange(uint change, uint type, ref string serialNumber)
        {
            switch (type)
            {
                case 1:
                case 3:
                    string serialNo = serialNumber;
                    if (string.IsNullOrEmpty(serialNo))
                        return;

                    LceDevice tDevice = null;
                    // A device that is not known leaves tDevice null. The ADD path then creates
                    // the device, and the REMOVE path only logs.
                    _devices.TryGetValue(serialNo, out tDevice);

                    switch (change)
                    {
                        case 1: // process ADD
                            if (tDevice != null)
                            {
                                // Okay, is already open. May have just been closed and now re-opened. Proceed as if EOnUsbDeviceChange was not called.
                                try
                                {
                                    ComInterface.DevOpenDeviceBySerialNo(ref serialNo, type, out ulong newHandle);
                                    tDevice.SetOnline(true, newHandle);
                                    switch (type)
                                    {
                                        case 1:
                                            _devicesManager.AddLiveDevice(tDevice, TiUsbInterfaceTypes.Lce2);
                                            break;

                                        case 3:
                                            _devicesManager.AddLiveDevice(tDevice, TiUsbInterfaceTypes.Lce3);
                                            break;
                                    }
                                    Log.Info($"MVncvaTiUsbDevice Device {tDevice.Identifier} OPENED");
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("MVncvaErrorOpeningDevice Error opening device with serial.", ex);
                                }
                                return;
                            }

                            // The device is new: it is opened by serial, recorded in _devices and
                            // published with its interface type. If opening fails, nothing is
                            // recorded.
                            LceDevice tempDevice = CreateDeviceFromSerial(serialNo, type);
                            if (tempDevice == null)
                                return;

                            _devices[tempDevice.Identifier] = tempDevice;

                            switch (type)
                            {
                                case 1:
                                    _devicesManager.AddLiveDevice(tempDevice, TiUsbInterfaceTypes.Lce2);
                                    break;

                                case 3:
                                    _devicesManager.AddLiveDevice(tempDevice, TiUsbInterfaceTypes.Lce3);
                                    break;
                            }

                            Log.Info($"MVncvaAddLiveDevice New Device Identifier: {tempDevice.Identifier}");
                            break;

                        case 2: // process REMOVE
                            if (tDevice != null)
                            {
                                ulong handle = tDevice.Handle;
                                try
                                {
                                    ComInterface.DevCloseDevice(ref handle);
                                }
                                catch (Exception ex)
                                {
                                    Log.Debug("Closing TiDev handle when fail.", ex);
                                }

                                // The device is marked offline with handle 0 after its handle is
                                // closed. It stays in _devices so a later ADD can reopen it.
                                tDevice.SetOnline(false, 0);
                                _devicesManager.RemoveLiveDevice(tDevice);
                                Log.Info($"MVncvaTiUsbDevice Device {tDevice.Identifier} CLOSED");
                            }
                            else
                            {
                                Log.Debug($"Removing tidev from internal list, not found. Serial: {serialNo}");
                            }

                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Does nothing while disabled. The schedulers are enabled on every call, while the polling
        /// thread is created only when it is not already running. A failure here disables the whole
        /// manager.
        /// </summary>
        private void StartDigitalInputListening()
        {
            if (ComInterface != null)
            {
                try
                {
                    DmxScheduler.Enable();
                    RdmScheduler.Enable();
                    if (!_continueDryingContactInputListening)
                    {
                        _continueDryingContactInputListening = true;
                        _digitalInputValues.Clear();
                        // Unlike the two worker threads, this thread is not marked as background.
                        _inputListeningThread = new Thread(CheckDryContactState) { Name = "Digital input listening" };
                        _inputListeningThread.Start();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("ErrorUpdatingTheTiUsbHandles", ex);
                    Disable();
                }
            }
        }

        /// <summary>
        /// Clears the flag and waits for the polling thread with no timeout. Because the loop
        /// sleeps at most 100 ms per pass, the join returns after about one pass. The schedulers
        /// are disabled even when no thread was running.
        /// </summary>
        private void StopDigitalInputListening()
        {
            _continueDryingContactInputListening = false;
            if (_inputListeningThread != null)
            {
                _inputListeningThread.Join();
                _inputListeningThread = null;
            }

            DmxScheduler.Disable();
            RdmScheduler.Disable();
        }

        private void DevicesManagerInterfacesChanged(object sender, ListChangedEventArgs<IManagedDevice> e)
        {
            UpdateVisibleInterfaces();
        }

        /// <summary>
        /// Rebuilds both the visible interface list and the counters. For example, 5 show elements
        /// with 3 online give counts of 5, 3 and 2. Entries in the list are online live devices,
        /// whether or not they are show elements.
        /// </summary>
        private void UpdateVisibleInterfaces()
        {
            var managedInterfaces = _devicesManager.GetInterfaces();

            var info = new List<CommonDeviceInfo>();
            int numElements = 0;
            int numOnlineElements = 0;
            for (int i = 0; i < managedInterfaces.Length; i++)
            {
                IManagedDevice managedInterface = managedInterfaces[i];

                // Only show elements count toward the totals. Offline devices are never listed.
                if (managedInterface.IsShowElement)
                {
                    numElements++;
                    if (managedInterface.IsOnline)
                        numOnlineElements++;
                }

                var imli = managedInterface.LiveDevice;

                if (imli != null && managedInterface.IsOnline)
                {
                    if (managedInterfaces[i].LiveDevice.DeviceType == LiveDeviceType.Lce)
                    {
                        info.Add(new CommonDeviceInfo(TiUsbDeviceNames.UsbDeviceName, TiUsbDeviceNames.UsbDeviceLocationPrefix,
                            managedInterfaces[i].LiveDevice.GetIdentifierString(), null));
                    }
                    else if (imli is IManagedENetInterface manen && !string.IsNullOrEmpty(manen.Name))
                    {
                        var eNet1LiveDevice = imli as LiveENet1Interface;
                        // Past the ENet1 check, the other live interface keyed by MAC is the legacy ENet2
                        // one (LiveENet2InterfaceLegacy, out of the build).
                        var eNet2LiveDevice = imli as LiveENetInterface<System.Net.NetworkInformation.PhysicalAddress>;
                        var eNet2CenLiveDevice = imli as LiveENet2InterfaceSympl;

                        // When no configuration matches, the location ends in IPAddress.Any, that
                        // is 0.0.0.0. The three live interface types are tried in order, and each
                        // reads its own IP address property.
                        IPAddress ip = IPAddress.Any;
                        if (eNet1LiveDevice != null)
                        {
                            if (eNet1LiveDevice.DeviceConfiguration != null)
                            {
                                ip = eNet1LiveDevice.DeviceConfiguration.GetPropertyValue<IPAddress>(ENet1DeviceConfiguration.IpAddressProperty);
                            }
                        }
                        else if (eNet2LiveDevice != null)
                        {
                            if (eNet2LiveDevice.DeviceConfiguration != null)
                            {
                                ip = eNet2LiveDevice.DeviceConfiguration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationLegacy.IpAddressProperty);
                            }
                        }
                        else
                        {
                            if (eNet2CenLiveDevice?.DeviceConfiguration != null)
                            {
                                ip = eNet2CenLiveDevice.DeviceConfiguration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationSympl.IpAddressProperty);
                            }
                        }

                        info.Add(new CommonDeviceInfo(manen.ENetDeviceType.ToString(),
                            TiUsbDeviceNames.ENetDeviceLocationPrefix + ip, manen.Name, null));
                    }
                }
            }

            UpdateInfo(info);
            SetDeviceStates(numElements, numOnlineElements, numElements - numOnlineElements);
        }

        /// <summary>
        /// Every 100 ms, queues one dry‑contact read per registered device. It skips a pass while
        /// the programmer is running, and ends on its own once the COM interface is gone.
        /// </summary>
        private void CheckDryContactState()
        {
            while (_continueDryingContactInputListening)
            {
                // The polling loop never sets this signal, so the wait below acts as a 100 ms
                // sleep.
                _digitalInputSignal.Reset();
                if (ComInterface != null)
                {
                    if (!ComInterface.IsProgrammerRunning)
                    {
                        lock (_systemDevices)
                        {
                            foreach (var device in _systemDevices)
                            {
                                try
                                {
                                    ulong handle = device.Value.Handle;
                                    EnqueueComCommand(new DevGetDryContactIoComCommand(this, handle, 0, 1));
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("Error while sending a dry contact input message to devices.", ex);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no COM interface the thread ends itself. The cleared flag lets
                    // StartDigitalInputListening start a new thread later.
                    _continueDryingContactInputListening = false;
                }

                if (_continueDryingContactInputListening)
                    _digitalInputSignal.WaitOne(100);
            }
        }

        /// <summary>
        /// Linear search over the registered system devices. It returns the first device whose
        /// handle matches, or null.
        /// </summary>
        private LceDevice GetDeviceByHandle(ulong handle)
        {
            lock (_systemDevices)
            {
                foreach (KeyValuePair<ISystemDevice, LceDevice> device in _systemDevices)
                {
                    if (device.Value.Handle == handle)
                        return device.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// One input reading per device handle. OldInAndOutput is the value used for change
        /// detection, and NewIn is passed on as an int.
        /// </summary>
        internal struct DigitalInputState
        {
            public readonly ulong Handle;
            public readonly ushort OldInAndOutput;
            public readonly uint NewIn;
            public DigitalInputState(ulong handle, ushort oldInAndOutput, uint newIn)
            {
                Handle = handle;
                OldInAndOutput = oldInAndOutput;
                NewIn = newIn;
            }
        }

        /// <summary>
        /// COM event sink. It forwards service shutdown and USB device changes to the manager and
        /// ignores the display page callbacks.
        /// </summary>
        private sealed class ManagementEvents : ITorverexTiUsbEvent
        {
            private readonly TiUsbManager _parentManager;

            public ManagementEvents(TiUsbManager parentManager)
            {
                _parentManager = parentManager;
            }

            public void OnBeforeChangeCurrentPage(ref string psPageId, ref string psText)
            {
            }

            public void OnPressDisplayKeyOk(ref string psPageId, ref string psGotoPageId)
            {
            }

            public void OnServiceShutdown()
            {
                _parentManager.OnServiceShutdown();
            }

            public void OnUsbDeviceChange(uint eAction, uint iType, ref string serialNumber)
            {
                _parentManager.OnUsbDeviceChange(eAction, iType, ref serialNumber);
            }

            /// <summary>
            /// The identifier, size and state arguments are part of the callback signature and are
            /// not read.
            /// </summary>
            public void OnUsbDeviceFileUpload(uint unknownId, ref string serialNumber, int state, ulong transferredSize, ulong fileSize)
            {
                // upload isn't used, so ignore this event
            }
        }
    }
}
