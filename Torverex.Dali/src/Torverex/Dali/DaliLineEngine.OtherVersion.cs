/*
 * Runs one DALI bus line on a dedicated engine thread. The thread wakes on a signal or every 50 ms
 * and drains three bounded queues: received frames, instant device commands, and device or config
 * actions. Public methods fill those queues from other threads. Between drains the thread drives
 * transmit processing and at most one running task at a time: scan, address or property update.
 * Tasks are chained through a FlowChart tree built in the constructor; the task-management mode
 * picks the starting step, and ProcessTasks follows each step's jump target once the running task
 * reports finished. In standard-only mode the thread instead echoes each received frame back to
 * the controller, along with any response the device manager produces. Line status, device,
 * config, property and input changes are reported through events.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Threading;
using Torverex.Contracts.Internal.Common;
using Torverex.Base.Collections;
using Torverex.Base.Utils;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using HighResolutionCounter = Torverex.Base.Utils.HighResolutionCounter;

#endregion

namespace Torverex.Dali
{
    internal sealed class DaliLineEngine : IDaliLineEngine, IDisposable {
        private readonly DaliDeviceManager _daliDeviceManager;
        private readonly DaliDeviceConfigManager _daliDeviceConfigManager;


        /// <summary>
        /// Each queue-logic component is handed this engine, except RequestQueueLogic, which gets
        /// the device manager. The constructor registers TransmitQueueLogic as RequestQueueLogic's
        /// frame receiver, so processed requests flow on to the transmit side.
        /// </summary>
        internal readonly RequestQueueLogic RequestQueueLogic;
        internal readonly TransmitQueueLogic TransmitQueueLogic;
        internal readonly DeviceScanQueueLogic DeviceScanQueueLogic;
        internal readonly DeviceAddressQueueLogic DeviceAddressQueueLogic;
        internal readonly DevicePropertiesUpdateLogic DevicePropertiesUpdateLogic;

        /// <summary>
        /// These are bounded queues filled by public methods and drained only by the engine thread.
        /// Capacities are 200 received frames, 1000 config actions and 100 instant commands.
        /// </summary>
        private readonly LimitedConcurrentQueue<IDaliCommandFrame> _frameQueue;
        private readonly LimitedConcurrentQueue<DeviceConfigActionParam> _deviceConfigActionParamQueue;
        private readonly LimitedConcurrentQueue<DaliInstantDeviceCommand> _daliInstantDeviceCommandQueue;

        private readonly DaliManager _daliManager;
	    private readonly FlowChart _taskDependencies;

        /// <summary>
        /// Set from the constructor's isDaliIndependentMode argument. When true,
        /// CommandProcessStarter runs FrameForwardingLoop instead of MainProcessLoop, and
        /// MarkAllDevicesForRefresh does nothing.
        /// </summary>
        private readonly bool _isDALIStandardOnly;

        private Thread _engineThread;
        /// <summary>
        /// Written by ExitEngineThread and StartEngineThread on caller threads. The loops read it
        /// between steps, which is why it is volatile.
        /// </summary>
        private volatile bool _stopEngine;
        /// <summary>
        /// _currentTask is the task whose logic ProcessTasks is stepping. _waitingTask is the task
        /// queued to start once the current one is Idle. _taskParam holds the start parameters for
        /// the waiting task and is cleared when that task is promoted.
        /// </summary>
        private EngineTaskType _currentTask;
        private EngineTaskType _waitingTask;
        private QueueTaskLogic.TaskParam _taskParam;
        /// <summary>
        /// Starts at 1 and is advanced only through NextSequence, so every frame built here gets a
        /// fresh sequence number.
        /// </summary>
        private int _cmdTransCnt;
        /// <summary>
        /// Holds the HighResolutionCounter time, in microseconds, before which
        /// UpdateDevicesPeriodically skips its work. Starting at 0 makes the first pass run at
        /// once.
        /// </summary>
        private long _broadcastTimeCounter;

        private volatile TaskManageType _taskManageType;
        /// <summary>
        /// False right after the TaskManageMode setter runs and true after ApplyTaskManageType.
        /// When a task finishes, ProcessTasks reads it to choose between re-applying the mode and
        /// advancing to the next flow-chart step.
        /// </summary>
        private bool _manageTypeChanged;
        /// <summary>
        /// _isIdentifying records whether broadcast identify blinking is on. _deviceIdentifying is
        /// the current on/off phase of the blink. _identifyIdleTicks is the microsecond time of the
        /// next toggle.
        /// </summary>
        private bool _isIdentifying;
        private bool _deviceIdentifying;
        private long _identifyIdleTicks;
        private bool _unaddressedDevicesPresent;
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(DaliLogRepositories.Ensure("Torverex.Dali"), "DaliLine");

        public static bool GlobalFlag = false;

        private DaliLineEngineEventArgs.DaliLineEngineEventType _lastLineEngineEventType;
        private FlowChart _currentTaskItem;

        /// <summary>
        /// Line Guid - Unique Engine Id
        /// </summary>
        private Guid _id;

        /// <summary>
        /// Line number - 0-63
        /// </summary>
        private byte _lineNo;

        ///<summary>
        /// Line logical name
        ///</summary>
        private string _displayName;

        private DaliThreadState _threadState;
        private IDaliLineEngineObserver _observer;
	  
        /// <summary>
        /// Set by WakeEngineThread and ExitEngineThread, and reset by each loop just before it
        /// waits. A signal therefore cuts the 50 ms wait short.
        /// </summary>
        private readonly ManualResetEvent m_RestartSignal = new ManualResetEvent(false);
        
        /// <summary>
        /// The device and config managers must exist before RequestQueueLogic, which is built from
        /// Devices. The five logic components must exist before CreateTaskDependencies, whose
        /// polling step receives this engine.
        /// </summary>
        public DaliLineEngine(DaliManager daliManager, Guid id, bool isDaliIndependentMode = false) {
	        
            _daliManager = daliManager ?? throw new ArgumentNullException(nameof(daliManager));
            _isDALIStandardOnly = isDaliIndependentMode;

            ThreadState = DaliThreadState.BeforeExecute;

            _daliDeviceManager = new DaliDeviceManager(this);
            _daliDeviceConfigManager = new DaliDeviceConfigManager(this);

            Id = id;
            // The TaskManageMode assignment below resets this flag to false again, so on its own
            // this value does not survive construction.
            _manageTypeChanged = true;

            _frameQueue = new LimitedConcurrentQueue<IDaliCommandFrame>(200, true);
            _deviceConfigActionParamQueue = new LimitedConcurrentQueue<DeviceConfigActionParam>(1000, true);
            _daliInstantDeviceCommandQueue = new LimitedConcurrentQueue<DaliInstantDeviceCommand>(100, true);

            _currentTask = EngineTaskType.Idle;
            _waitingTask = EngineTaskType.Idle;
            _cmdTransCnt = 1;
            _broadcastTimeCounter = 0;
            _unaddressedDevicesPresent = false;

            // Manual mode means ProcessTasks never advances the flow chart by itself, so tasks
            // start only after SwitchToTask, Disconnect, OnNeedDeviceRescan or a later mode
            // change.
            this.TaskManageMode = TaskManageType.Manual;
            RequestQueueLogic = new RequestQueueLogic(Devices, "RequestQueue");

            TransmitQueueLogic = new TransmitQueueLogic(this);
            DeviceScanQueueLogic = new DeviceScanQueueLogic(this);
            DeviceAddressQueueLogic = new DeviceAddressQueueLogic(this);
            DevicePropertiesUpdateLogic = new DevicePropertiesUpdateLogic(this);

            // create Dependencies
            CreateTaskDependencies(out _taskDependencies);
            // The current step starts at the root. Its jump target is ContinuousLoop, which
            // MoveToNextTaskItem follows only once the mode is no longer Manual.
            CurrentTaskItem = _taskDependencies;

            LastLineEngineEventType = DaliLineEngineEventArgs.DaliLineEngineEventType.Ready;
            // 255 marks the line as unassigned: IsDaliLine is false, so MainProcessLoop handles
            // received frames but skips transmit and task processing until Connect assigns a
            // number below 255.
            LineNo = 0xFF;
            RequestQueueLogic.RegisterFrameReceiver(TransmitQueueLogic);
        }


        #region Dispose Interface

        private bool _disposed;

       

        /// <summary>
        /// A second call returns at once. Dispose does not clear any queue, so items still queued
        /// are simply never processed.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // This must run before _disposed is set, because StopEngineThread returns immediately
            // once the engine counts as disposed.
            StopEngineThread();

            _disposed = true;

            // raiseLineEngineChanged drops this event if Disconnected was already the last event
            // raised, for example after an earlier Disconnect.
            raiseLineEngineChanged(DaliLineEngineEventArgs.DaliLineEngineEventType.Disconnected,
                new DaliLineEngineEventArgs.DaliLineProgress(0, 0, 100));

			m_RestartSignal.Dispose();
	        
            // The engine is detached from the request side and its observer is cleared before the
            // components are disposed, so no further frames are routed to a disposed transmit
            // queue.
            RequestQueueLogic.UnregisterFrameReceiver();
            Observer = null;

            TransmitQueueLogic.Dispose();
            DeviceScanQueueLogic.Dispose();
            DeviceAddressQueueLogic.Dispose();
            DevicePropertiesUpdateLogic.Dispose();

            Configs.Dispose();
            Devices.Dispose();
        }
        #endregion

        /// <summary>
        /// Last LineEngineEventType
        /// </summary>
        public DaliLineEngineEventArgs.DaliLineEngineEventType LastLineEngineEventType
        {
            get { return _lastLineEngineEventType; }
            private set { _lastLineEngineEventType = value; }
        }

        /// <summary>
        /// Task management type
        /// </summary>
        public TaskManageType TaskManageMode
        {
            get { return _taskManageType; }
            // StopScanOrAddressDevices is not stored as a mode. It only raises the stop request on
            // the scan and address logic, and the previous mode stays in force. In every case
            // _manageTypeChanged becomes false, so the next finished task re-applies the current
            // mode instead of advancing the flow chart.
            set
            {
                if (value == TaskManageType.StopScanOrAddressDevices)
                {
                    SetStopRequested(true);
                }
                else
                {
                    _taskManageType = value;
                }

                _manageTypeChanged = false;
            }
        }

        /// <summary>
        /// Current task
        /// </summary>
        public FlowChart CurrentTaskItem
        {
            get { return _currentTaskItem; }
            private set { _currentTaskItem = value; }
        }

        /// <summary>
        /// Engine Id
        /// </summary>
        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// DALI line number 0-63, others indicate unknown.
        /// </summary>
        public byte LineNo
        {
            get { return _lineNo; }
            internal set { _lineNo = value; }
        }

        /// <summary>
        /// DALI line logical display name.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        /// <summary>
        /// Is DALI line.
        /// </summary>
        public bool IsDaliLine => LineNo < 255;

        /// <summary>
        /// Bus line device container
        /// </summary>
        public DaliDeviceManager Devices => _daliDeviceManager;

        /// <summary>
        /// Bus line configuration manager
        /// </summary>
        public DaliDeviceConfigManager Configs => _daliDeviceConfigManager;

        /// <summary>
        /// Thread state
        /// </summary>
        public DaliThreadState ThreadState {
            get { return _threadState; }
            private set { _threadState = value; }
        }

        /// <summary>
        /// The event fires only when the value actually changes. Assigning the same value twice
        /// raises it at most once.
        /// </summary>
        public bool UnaddressedDevicesPresent {
            get { return _unaddressedDevicesPresent; }
            set {
                if (_unaddressedDevicesPresent == value) {
                    return;
                }

                _unaddressedDevicesPresent = value;

                UnaddressedDevicesPresentChanged?.Invoke(this, _unaddressedDevicesPresent);
            }
        }

        /// <summary>
        /// Next command transmission sequence number
        /// </summary>
        internal int NextSequence {
            // Returns the counter and then increments it. Once the counter reaches int.MaxValue it
            // is set back to 1 and 1 is returned, so int.MaxValue itself is never handed out. For
            // example, a counter at int.MaxValue - 1 yields that value, and the next call yields
            // 1.
            get {
                if (_cmdTransCnt < int.MaxValue) {
                    return _cmdTransCnt++;
                }

                _cmdTransCnt = 1;
                return _cmdTransCnt;
            }
        }

        private IDaliLineEngineObserver Observer {
            get { return _observer; }
            set { _observer = value; }
        }

        /// <summary>
        /// The interface view of the observer is an explicit implementation backed by the same
        /// private field that RegisterObserver and Dispose use.
        /// </summary>
        IDaliLineEngineObserver IDaliLineEngine.Observer {
            get { return Observer; }
            set { Observer = value; }
        }

        #region Event
        public event EventHandler<DaliLineEngineEventArgs> LineEngineChanged;

	    public event EventHandler<DaliDevicesEventArgs> DevicesChanged;

	    public event EventHandler<DaliDevicesEventArgs> ConfigsChanged;

	    public event EventHandler<DaliDevicePropertyEventArgs> DevicePropertyChanged;

	    public event EventHandler<DaliInputSignalEventArgs> DeviceInputSignal;

	    public event EventHandler<bool> UnaddressedDevicesPresentChanged;

	    #endregion
	    
        /// <summary>
        /// Wake the command waiting and processing cycle.
        /// </summary>
        public void WakeEngineThread() {
            // The engine thread wakes at the next WaitOne instead of waiting out the 50 ms
            // timeout.
            m_RestartSignal.Set();
        }

        /// <summary>
        /// Exit command waiting and processing cycle.
        /// </summary>
        public void ExitEngineThread() {
            // The flag is set before the signal, so the woken loop sees the stop request at its
            // next check.
            _stopEngine = true;
            m_RestartSignal.Set();
        }

        /// <summary>
        /// Set bus line as active, bus line is inactive by default. It will restart device scanning and initialized devices.
        /// </summary>
        /// <param name="lineNo">DALI bus line number, 0-63 을 할당받으면 Connected, 255 이면 Disconnected</param>
        public void Connect(byte lineNo) {
            // Connecting again to the same number is a no-op. Any number below 255 counts as
            // connected, not only 0-63. Connect(255) just stores 255 and queues the refresh
            // without raising an event.
            if (LineNo == lineNo) {
                return;
            }

            LineNo = lineNo;

            if (IsDaliLine) {
                raiseLineEngineChanged(DaliLineEngineEventArgs.DaliLineEngineEventType.Connected, null);
            }

            // refresh states
            ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(DaliProtocolType.None, DaliAddressType.Broadcast,
                255, DaliInstantDeviceCommand.InstantCommandType.BaseMarkAllDeviceForRefreshState, 0u, 0));
        }

        /// <summary>
        /// Destroy DALI line activation state.
        /// </summary>
        public void Disconnect() {
            // Already at 255 means already disconnected, so no event or command is repeated.
            if (LineNo == 255) {
                return;
            }

            LineNo = 255;

            raiseLineEngineChanged(DaliLineEngineEventArgs.DaliLineEngineEventType.Disconnected, null);
            ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(DaliProtocolType.None, DaliAddressType.Broadcast,
                255, DaliInstantDeviceCommand.InstantCommandType.BaseSetAllDevicesStateOffline, 0u, 0));

            // Clearing the waiting task and then switching to ContinuousLoop makes
            // ApplyTaskManageType queue that step's line scan as the next task. The scan starts
            // once the running task finishes, and on reconnection it restarts device discovery.
            _waitingTask = EngineTaskType.Idle;
            TaskManageMode = TaskManageType.ContinuousLoop;
            ApplyTaskManageType(TaskManageMode);
        }

        /// <summary>
        /// A DALI frame was received using the hardware interface.
        /// Sent from the hardware interface.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Payload</param>
        public void OnDaliCommandFrameReceived(object sender, ValueEventArgs<IDaliCommandFrame> e) {
            // Null event arguments are ignored. The frame itself is filtered further in
            // ReceiveDaliFrame.
            if (e == null) {
                return;
            }

            ReceiveDaliFrame(e.Value);
        }

        /// <summary>
        /// Device state polling thread needs rescan.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="eventArgs">nothing special</param>
        public void OnNeedDeviceRescan(object sender, EventArgs eventArgs) {
            // Discards any waiting task and re-applies the current mode, so the mode's starting
            // step is queued again. In Manual mode this only clears the current flow-chart step.
            _waitingTask = EngineTaskType.Idle;
            ApplyTaskManageType(TaskManageMode);
        }

        public void RegisterObserver(IDaliLineEngineObserver observer) {
            Observer = observer;
        }

        /// <summary>
        /// Start engine thread.
        /// </summary>
        public void StartEngineThread() {
            logger.Debug("Engine start - Line : " + DisplayName + ", id : " + Id);

            try {
                // The previous thread is captured before StopEngineThread nulls the field, and is
                // then joined with no timeout. This way the old loop has fully exited before
                // _stopEngine is cleared for the new thread, and the old loop cannot see the
                // cleared flag and keep running.
                var previousThread = _engineThread;
                StopEngineThread();
                previousThread?.Join();
                _stopEngine = false;
                _engineThread = new Thread(CommandProcessStarter) {Name = "DALI_CMD_Process"};
                _engineThread.Start();
            }
            catch (Exception ex) {
                // Any failure to start is only logged, so callers cannot tell from this method
                // whether a thread is running. ThreadState shows that.
                logger.Error("Engine start error - line : " + DisplayName + ", id : " + Id + ", " + ex.Message);
            }
        }

        /// <summary>
        /// Stop engine thread.
        /// </summary>
        public void StopEngineThread() {
            // After Dispose this returns immediately, which is why Dispose calls it before setting
            // _disposed.
            if (_disposed) {
                return;
            }

            try {
                if (_engineThread != null) {
                    logger.Debug("Engine Stop - Line : " + DisplayName + ", id : " + Id);

                    ExitEngineThread();
                    _stopEngine = true;

                    // The join waits at most 50 ms. StartEngineThread adds an unbounded join of
                    // its own to cover a loop still finishing its pass.
                    _engineThread.Join(50);
                }
            }
            catch (Exception ex) {
                logger.Error("Engine Stop error : " + DisplayName + ", id : " + Id + ", " + ex.Message);
                _engineThread?.Abort();
            }
            finally {
                // The signal is cleared and the thread reference dropped even if stopping threw,
                // so a later StartEngineThread starts from a known state.
                m_RestartSignal.Reset();
                _engineThread = null;
            }
        }

        /// <summary>
        /// Checks that there are no ongoing or pending tasks.
        /// </summary>
        /// <returns>true = no ongoing or pending task</returns>
        public bool TaskIdleCheck() {
            // True only when no task is running and none is queued. A non-Manual mode can queue
            // the next task as soon as the current one finishes.
            return (_currentTask == EngineTaskType.Idle) && (_waitingTask == EngineTaskType.Idle);
        }

        /// <summary>
        /// Check if there is a device address conflict - Unaddressed only.
        /// </summary>
        /// <returns>true = conflict is present</returns>
        public bool CheckShortAddressConflict() {
            return this.TransmitQueueLogic.HasShortAddressConflict;
        }


        /// <summary>
        /// Spawn new task.
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="startParams">Map containing task parameters</param>
        public void SwitchToTask(EngineTaskType taskType, Dictionary<string, object> startParams) {
            // This only queues the task, replacing any earlier queued one. ProcessTasks starts it
            // once the current task is Idle or finished, and the parameters are wrapped in a new
            // TaskParam at that point.
            _waitingTask = taskType;
            _taskParam = new QueueTaskLogic.TaskParam(startParams);
        }

        /// <summary>
        /// Enable or disable the device identification function of a specific device.
        /// </summary>
        /// <param name="protocolType">Dali Protocol type</param>
        /// <param name="shortAddress">Device short address 0-63</param>
        /// <param name="isIdentifying">Is identifying enabled</param>
        public void SetSingleDeviceIdentifying(DaliProtocolType protocolType, byte shortAddress, bool isIdentifying) {
            // Every device is cleared first, so at most one device is left identifying. If the
            // device is not found, or isIdentifying is false, none are.
            foreach (var daliDevice in this.Devices.DeviceList) {
                daliDevice.IsIdentifying = false;
            }

            if (!isIdentifying) {
                return;
            }

            var dev = this.Devices.FindDeviceByShortAddress(protocolType, shortAddress);

            if (dev != null) {
                dev.IsIdentifying = true;
            }
        }

        /// <summary>
        /// Enable or disable the device identification function for all devices.
        /// </summary>
        /// <param name="protocolType">DALI Protocol type</param>
        /// <param name="isIdentifying">Is identifying enabled</param>
        public void SetAllDevicesIdentifying(DaliProtocolType protocolType, bool isIdentifying) {
            // Repeating the current state does nothing, so a second "on" does not restart the
            // blink.
            if (_isIdentifying == isIdentifying) {
                return;
            }

            _isIdentifying = isIdentifying;

            foreach (var daliDevice in this.Devices.DeviceList) {
                daliDevice.IsIdentifying = false;
            }

            // A toggle time of 0 lies in the past, so ToggleIdentifyBlink switches the phase on
            // the next loop pass when identifying is on.
            _identifyIdleTicks = 0;

            // The blink in ToggleIdentifyBlink only re-sends the standard identify broadcast,
            // whatever protocol started it. The Syrovio broadcast is sent once here and takes no
            // on/off value.
            switch (protocolType) {
                case DaliProtocolType.DaliStandard:
                    TransmitIdentifyBroadcast(isIdentifying);
                    break;
                case DaliProtocolType.SyrovioInput:
                    TransmitSyrovioIdentifyBroadcast();
                    break;
                // For any other protocol type, both the standard and the Syrovio identify broadcasts
                // are sent.
                default:
                    TransmitIdentifyBroadcast(isIdentifying);
                    TransmitSyrovioIdentifyBroadcast();
                    break;
            }
        }

        /// <summary>
        /// Transmit DALI instant command.
        /// </summary>
        /// <param name="command">command parameter</param>
        public void ExecuteDeviceInstantCommand(DaliInstantDeviceCommand command)
        {
            // Instant commands are silently dropped while a scan or address task runs, or after
            // Dispose. Otherwise they are queued and the thread is woken to handle them on its
            // next pass.
            if (_currentTask == EngineTaskType.AddressDevices || _currentTask == EngineTaskType.ScanDevices || _disposed) {
                return;
            }

            _daliInstantDeviceCommandQueue.Enqueue(command);
            WakeEngineThread();
        }

        /// <summary>
        /// Update virtual device mapping information.
        /// </summary>
        public void UpdateMemberInGroupsDeviceConfig(Guid deviceId, uint memberInGroups)
        {
            // Builds a config change that carries only the group bitmask. The short address is
            // given as 255 because ProcessDeviceConfigAction looks the config up by device ID, not
            // by address.
            var config = new List<DaliKeyValuePair>( ){
                              new DaliKeyValuePair(DaliDevicePropertyIds.PropIdMemberOfGroups, memberInGroups)
                          };
            _deviceConfigActionParamQueue.Enqueue(new DeviceConfigActionParam(DeviceConfigActionParam.ActionEnum.ConfigUpdate,
                DaliProtocolType.DaliStandard, 255, deviceId, DaliDeviceType.None, config));
        }

        /// <summary>
        /// Apply device information.
        /// </summary>
        /// <param name="protocolType">protocol type</param>
        /// <param name="shortAddress">short address</param>
        /// <param name="deviceId">device id</param>
        /// <param name="deviceType">device type</param>
        /// <param name="configParams">configuration</param>
        public void AssignDeviceConfig(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType deviceType, List<DaliKeyValuePair> configParams)
        {
            if (configParams == null) {
                throw new ArgumentNullException("配置参数不能为空");
            }

            uint memberInGroups;

            // For a device that has virtual-device group membership, the manager's value overrides
            // or supplies the member-of-groups entry. This changes the caller's list in place.
            if (_daliManager.GetVirtualDeviceMemberInGroupsConfig(deviceId, out memberInGroups)) {
                var keyValuePair = configParams.Find(x => x.Key == DaliDevicePropertyIds.PropIdMemberOfGroups);

                if (keyValuePair != null) {
                    keyValuePair.Value = memberInGroups;
                }
                else {
                    configParams.Add(new DaliKeyValuePair(DaliDevicePropertyIds.PropIdMemberOfGroups, memberInGroups));
                }
            }

            // Config actions do not wake the engine thread. They are applied on the next pass, at
            // most about 50 ms later, in the order they were queued.
            _deviceConfigActionParamQueue.Enqueue(new DeviceConfigActionParam(DeviceConfigActionParam.ActionEnum.ConfigAssign, protocolType,
                shortAddress, deviceId, deviceType, configParams));
        }

        /// <summary>
        /// Remove device information.
        /// </summary>
        /// <param name="protocolType">Dali protocol type</param>
        /// <param name="shortAddress">Device short address</param>
        public void RemoveDeviceConfig(DaliProtocolType protocolType, byte shortAddress)
        {
            _deviceConfigActionParamQueue.Enqueue(new DeviceConfigActionParam(DeviceConfigActionParam.ActionEnum.ConfigRemove, protocolType,
                shortAddress, Guid.Empty, DaliDeviceType.None, null));
        }

        /// <summary>
        /// Clear device configurations
        /// </summary>
        /// <param name="protocolType">Dali protocol type</param>
        public void ClearDeviceConfigs(DaliProtocolType protocolType)
        {
            _deviceConfigActionParamQueue.Enqueue(new DeviceConfigActionParam(DeviceConfigActionParam.ActionEnum.ConfigClear, protocolType,
                255, Guid.Empty, DaliDeviceType.None, null));
        }

        /// <summary>
        /// Delete device
        /// </summary>
        /// <param name="protocolType">DALI protocol type</param>
        /// <param name="shortAddress">Current device address</param>
        public void DeleteRealDeviceShortAddress(DaliProtocolType protocolType, byte shortAddress)
        {
            _deviceConfigActionParamQueue.Enqueue(new DeviceConfigActionParam(DeviceConfigActionParam.ActionEnum.DeviceDelete, protocolType,
                shortAddress, Guid.Empty, DaliDeviceType.None, null));
        }

        /// <summary>
        /// Initialize DALI device - Reset.
        /// </summary>
        /// <param name="protocolType">DALI protocol type</param>
        /// <param name="shortAddress">Device short address</param>
        public void ResetRealDevice(DaliProtocolType protocolType, byte shortAddress)
        {
            _deviceConfigActionParamQueue.Enqueue(new DeviceConfigActionParam(DeviceConfigActionParam.ActionEnum.DeviceReset,
                protocolType, shortAddress, Guid.Empty, DaliDeviceType.None, null));
        }

        /// <summary>
        /// Remove actual DALI device - Remove short address.
        /// </summary>
        /// <param name="protocolType">DALI protocol type</param>
        /// <param name="shortAddress">Current device address</param>
        public void RemoveRealDevice(DaliProtocolType protocolType, byte shortAddress)
        {
            _deviceConfigActionParamQueue.Enqueue(new DeviceConfigActionParam(DeviceConfigActionParam.ActionEnum.DeviceRemove, protocolType,
                shortAddress, Guid.Empty, DaliDeviceType.None, null));
        }

        /// <summary>
        /// Modify DALI device address.
        /// </summary>
        /// <param name="protocolType">Dali protocol type</param>
        /// <param name="oldShortAddress">Original short address</param>
        /// <param name="newShortAddress">New short address</param>
        public void ModifyRealDeviceShortAddress(DaliProtocolType protocolType, byte oldShortAddress, byte newShortAddress)
        {
            // The new address is stored as a byte. The DeviceChange handler only accepts a value
            // that matches "is byte", so changing its type would make the change a no-op.
            var config = new List<DaliKeyValuePair>(){
                                  new DaliKeyValuePair ("new_address", newShortAddress)
                              };

             _deviceConfigActionParamQueue.Enqueue(new DeviceConfigActionParam(DeviceConfigActionParam.ActionEnum.DeviceChange, protocolType,
                oldShortAddress, Guid.Empty, DaliDeviceType.None, config));
        }

        /// <summary>
        /// Scan device status information.
        /// </summary>
        /// <param name="protocolType">DALI protocol type</param>
        /// <param name="shortAddress">Device address</param>
        public void RescanRealDevice(DaliProtocolType protocolType, byte shortAddress)
        {
            var config = new List<DaliKeyValuePair>(){
                                  new DaliKeyValuePair("address", shortAddress)
                              };

            _deviceConfigActionParamQueue.Enqueue(new DeviceConfigActionParam(DeviceConfigActionParam.ActionEnum.DeviceRescan, protocolType,
                shortAddress, Guid.Empty, DaliDeviceType.None, config));
        }

        /// <summary>
        /// DALI frame received for this line.
        /// </summary>
        /// <param name="frame">frame</param>
        public void ReceiveDaliFrame(IDaliCommandFrame frame)
        {
            // Only frames travelling toward the engine are accepted. Frames for other line numbers
            // are also ignored, so while the line is unassigned only frames stamped 255 get
            // through.
            if (frame == null || frame.Direction != SignalDirection.ToEngine || _disposed) {
                return;
            }

            if (frame.LineNo != LineNo) {
                return;
            }

            // Returns how many queued frames the 200-entry limit forced out to make room. A
            // positive count is only logged.
            var removedCount = _frameQueue.EnqueueAndCountLimitationRemovedObjects(frame);
            if (removedCount > 0) {
                logger.Debug("FrameQueue的记录数 @ " + Id + " 【" + DisplayName + "】 超过限制并被移除 " + removedCount);
            }

            WakeEngineThread();
        }

        /// <summary>
        /// Send DALI frame to the controller.
        /// </summary>
        /// <param name="frame">frame</param>
        public void SendDaliFrameToController(IDaliCommandFrame frame)
        {
            if (frame == null || Observer == null) {
                return;
            }

            if (frame.Direction != SignalDirection.ToController || _disposed) {
                return;
            }

            // The line number is stamped onto the outgoing frame, which overwrites whatever the
            // frame carried.
            frame.LineNo = LineNo;
            Observer?.OnSendDaliFrameToController(Id, frame);
        }

        /// <summary>
        /// Frame forwarding cycle - DALI standard only mode.
        /// </summary>
        protected void FrameForwardingLoop()
        {
            while (!_stopEngine) {
                try {
                    if (_stopEngine) {
                        break;
                    }

                    // Resetting before waiting clears any wake that arrived during the previous
                    // pass. Frames queued meanwhile are still found by TryDequeue, at the latest
                    // after the 50 ms timeout.
                    m_RestartSignal.Reset();
                    m_RestartSignal.WaitOne(50);

                    if (_stopEngine) {
                        continue;
                    }

                    while (_frameQueue.TryDequeue(out var frame)) {
                        // The first three data bytes are copied into a new frame marked as an echo
                        // and addressed to the controller, so the controller sees its own frame
                        // reflected before any device response.
                        var echoFrame = new DaliCommandFrame(frame.Data[0],
                                                             frame.Data[1],
                                                             frame.Data[2],
                                                             frame.BitCount,
                                                             DateTime.Now.Ticks,
                                                             frame.SendTwice,
                                                             frame.CommandPriority,
                                                             BusReflectionState.Echo,
                                                             DaliCommandFrame.GetTickCount(),
                                                             frame.LineNo,
                                                             SignalDirection.ToController);

                        SendDaliFrameToController(echoFrame);

                        // The true argument is the forwarding-mode flag. Any reply the device
                        // model produces appears in Devices.SendResponseFrame, which is checked
                        // right after.
                        RequestQueueLogic.ProcessFrame(frame, true);

                        if (Devices.SendResponseFrame != null) {
                            // A collision marking is kept. Any other state is marked as a bus
                            // reply before the frame is sent and the slot is cleared for the next
                            // frame.
                            if (Devices.SendResponseFrame.ReflectionState != BusReflectionState.Collision) {
                                Devices.SendResponseFrame.ReflectionState = BusReflectionState.Bus;
                            }
                            Devices.SendResponseFrame.Direction = SignalDirection.ToController;
                            Devices.SendResponseFrame.LineNo = LineNo;
                            SendDaliFrameToController(Devices.SendResponseFrame);
                            Devices.SendResponseFrame = null;
                        }

                        Devices.ProcessPending();
                    }
                }
                catch (Exception) {
                    // Dummy
                }
            }
        }

        /// <summary>
        /// Main processing cycle.
        /// </summary>
        protected void MainProcessLoop()
        {
            while (!_stopEngine) {
                try {
                    if (_stopEngine) {
                        break;
                    }

                    // Same wait pattern as the forwarding loop: a wake signal or a 50 ms timeout,
                    // whichever comes first.
                    m_RestartSignal.Reset();
                    m_RestartSignal.WaitOne(50);

                    if (_stopEngine) {
                        continue;
                    }

                    // Instant commands come first so user actions are not delayed behind frame
                    // handling. Identify toggling, config actions and the 100 ms periodic update
                    // follow.
                    TransmitDirectInstantCommands();

                    if (_stopEngine) {
                        break;
                    }

                    ToggleIdentifyBlink();
                    ProcessDeviceConfigActions();
                    UpdateDevicesPeriodically();

                    if (_stopEngine) {
                        continue;
                    }

                    var count = 0;
                    IDaliCommandFrame frame;

                    // At most 30 received frames are handled per pass, so the stop flag and the
                    // instant-command queue are checked again at least that often. After each
                    // frame, while a line number is assigned, the transmit queue and the current
                    // task each get one step.
                    for (; count < 30 && _frameQueue.TryDequeue(out frame); count++) {
                        RequestQueueLogic.ProcessFrame(frame, false);

                        if (_stopEngine) {
                            break;
                        }

                        if (!_stopEngine && IsDaliLine) {
                            TransmitQueueLogic.Process();
                            ProcessTasks();
                        }
                    }

                    // With no received frames, transmit and tasks still get one step per pass, so
                    // scanning and polling keep going on an idle bus.
                    if (count == 0 && !_stopEngine && IsDaliLine) {
                        TransmitQueueLogic.Process();
                        ProcessTasks();
                    }
                }
                catch (Exception ex) {
                    // Errors are logged and the loop continues. An exception ends only the current
                    // pass, and work left in the queues is picked up on later passes.
                    logger.Error("MainProcess error : " + DisplayName + ", id : " + Id + ", " + ex.Message + " " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Sends an on or off identify frame to one short address through the normal transmit
        /// queue. Each call consumes one sequence number.
        /// </summary>
        internal void TransmitIdentifyCommand(bool isOn, byte shortAddress)
        {
            if (isOn) {
                TransmitQueueLogic.Enqueue(new IdentifyOnCmdFrame(null, NextSequence, DaliAddressType.Single, shortAddress));
                return;
            }

            TransmitQueueLogic.Enqueue(new IdentifyOffCmdFrame(null, NextSequence, DaliAddressType.Single, shortAddress));
        }

        internal void TransmitSyrovioIdentifyCommand(byte shortAddress)
        {
            TransmitQueueLogic.Enqueue(new SyrovioIdentifyCmdFrame(null, NextSequence, DaliAddressType.Single, shortAddress));
        }

        /// <summary>
        /// Unlike the queued helpers, this puts the frame in the priority slot of the transmit
        /// queue and wakes the thread so it goes out on the next pass.
        /// </summary>
        internal void SendCommandFrame(CommandFrame frame)
        {
            TransmitQueueLogic.EnqueuePriority(frame);
            WakeEngineThread();
        }

        /// <summary>
        /// Each FlowChart is built as (own step, step to jump to when its task finishes, task type,
        /// start parameters). MoveToNextTaskItem resolves every jump with FindStep from the root,
        /// so a jump can reach a step anywhere in the tree, not only a child.
        /// </summary>
        internal void CreateTaskDependencies(out FlowChart root)
        {
            root = new FlowChart(FlowChart.StepId.Root, FlowChart.StepId.ContinuousLoop, EngineTaskType.Idle, null);

            // ContinuousLoop scans the whole line without removing duplicate short addresses, then
            // jumps to UpdateAllProperties. That step updates all properties and jumps to
            // PollingUpdateProperties for periodic polling.
            var loop = root.AddChild(new FlowChart(FlowChart.StepId.ContinuousLoop, FlowChart.StepId.UpdateAllProperties, EngineTaskType.ScanDevices,
                new QueueTaskLogic.TaskParam() {
                    [DeviceScanQueueLogic.RemoveMultipleShortAddressesKey] = false,
                    [DeviceScanQueueLogic.ScanScopeKey] = "Line"
                }));

            loop.AddChild(new FlowChart(FlowChart.StepId.UpdateAllProperties, FlowChart.StepId.PollingUpdateProperties, EngineTaskType.UpdateProperties,
                new QueueTaskLogic.TaskParam() {
                    [DevicePropertiesUpdateLogic.UpdateModeKey] = DaliEngineDefinitions.UpdateMode.All
                }));

            // The polling step is its own FlowChart subtype constructed with this engine. Its jump
            // target is set inside that type rather than here.
            loop.AddChild(new StateOfStartPollingUpdateProperties(FlowChart.StepId.PollingUpdateProperties, EngineTaskType.UpdateProperties,
                new QueueTaskLogic.TaskParam() {
                    [DevicePropertiesUpdateLogic.UpdateModeKey] = DaliEngineDefinitions.UpdateMode.Polling
                },
                this));

            // RescanDevices scans with the rescan flag set and returns straight to polling,
            // skipping the full property update.
            loop.AddChild(new FlowChart(FlowChart.StepId.RescanDevices, FlowChart.StepId.PollingUpdateProperties, EngineTaskType.ScanDevices,
                new QueueTaskLogic.TaskParam() {
                    [DeviceScanQueueLogic.RescanKey] = true,
                    [DeviceScanQueueLogic.RemoveMultipleShortAddressesKey] = false
                }));

            root.AddChild(new FlowChart(FlowChart.StepId.ScanDevices, FlowChart.StepId.UpdateAllProperties, EngineTaskType.ScanDevices,
                new QueueTaskLogic.TaskParam() {
                    [DeviceScanQueueLogic.ScanScopeKey] = "Line"
                }));

            root.AddChild(new FlowChart(FlowChart.StepId.ScanDevicesAndRemoveMultipleShortAddresses, FlowChart.StepId.UpdateAllProperties, EngineTaskType.ScanDevices,
                new QueueTaskLogic.TaskParam() {
                    [DeviceScanQueueLogic.RemoveMultipleShortAddressesKey] = true,
                    [DeviceScanQueueLogic.ScanScopeKey] = "Line"
                }));

            // AddressUnaddressedDevices mode enters at this scan. Only when the scan finishes does
            // the chain move on to addressing unaddressed devices and then to the full property
            // update.
            var scanBeforeAddressing = root.AddChild(new FlowChart(FlowChart.StepId.ScanBeforeAddressing, FlowChart.StepId.AddressUnaddressedDevices, EngineTaskType.ScanDevices,
                new QueueTaskLogic.TaskParam() {
                    [DeviceScanQueueLogic.ScanScopeKey] = "Line"
                }));

            scanBeforeAddressing.AddChild(new FlowChart(FlowChart.StepId.AddressUnaddressedDevices, FlowChart.StepId.UpdateAllProperties, EngineTaskType.AddressDevices,
                new QueueTaskLogic.TaskParam() {
                    [DeviceAddressQueueLogic.AddressTypeKey] = DaliAddressType.Unaddressed
                }));

            root.AddChild(new FlowChart(FlowChart.StepId.AddressAllDevices, FlowChart.StepId.UpdateAllProperties, EngineTaskType.AddressDevices,
                new QueueTaskLogic.TaskParam() {
                    [DeviceAddressQueueLogic.AddressTypeKey] = DaliAddressType.Broadcast
                }));
        }

        internal void raiseLineEngineChanged(DaliLineEngineEventArgs.DaliLineEngineEventType eventType, DaliLineEngineEventArgs.DaliLineProgress progress)
        {
            // Line status events are suppressed when they repeat the last status raised. Other
            // event types, such as progress updates, always go out and also become the last type,
            // so a later status is raised again.
            switch (eventType) {
                case DaliLineEngineEventArgs.DaliLineEngineEventType.Ready:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.Connected:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.Disconnected:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.Scanning:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.Addressing:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.Initializing:
                    if (LastLineEngineEventType == eventType) {
                        return;
                    }
                    break;
            }

            LastLineEngineEventType = eventType;
            var args = new DaliLineEngineEventArgs(eventType, this, progress);
            LineEngineChanged?.Invoke(this, args);
        }

        internal void raiseDevicesChanged(DaliDevicesEventArgs args)
        {
            DevicesChanged?.Invoke(this, args);
        }

        internal void raiseDevicePropertyChanged(DaliDevicePropertyEventArgs args)
        {
            // Property changes are forwarded only when the arguments allow external notification.
            // Others stay internal.
            if (args.EnableExternalChangeEvent) {
                DevicePropertyChanged?.Invoke(this, args);
            }
        }

        internal void raiseConfigsChanged(DaliDevicesEventArgs args)
        {
            ConfigsChanged?.Invoke(this, args);
        }

        internal void raiseDeviceInputSignal(DaliInputSignalEventArgs args)
        {
            DeviceInputSignal?.Invoke(this, args);
        }

        /// <summary>
        /// Applies the same flag to both the address and scan logic. The flag is raised by the
        /// StopScanOrAddressDevices mode and cleared whenever the flow chart enters polling.
        /// </summary>
        private void SetStopRequested(bool stopRequested)
        {
            DeviceAddressQueueLogic.StopRequested = stopRequested;
            DeviceScanQueueLogic.StopRequested = stopRequested;
        }

        /// <summary>
        /// Idle counts as finished, so ProcessTasks can start a waiting task immediately. A task
        /// type not listed here counts as unfinished.
        /// </summary>
        private bool IsCurrentTaskFinished()
        {
            var result = false;
            lock (new object()) {
                switch (_currentTask) {
                    case EngineTaskType.Idle:
                        result = true;
                        break;
                    case EngineTaskType.ScanDevices:
                        result = DeviceScanQueueLogic.IsTaskFinished();
                        break;
                    case EngineTaskType.AddressDevices:
                        result = DeviceAddressQueueLogic.IsTaskFinished();
                        break;
                    case EngineTaskType.UpdateProperties:
                        result = DevicePropertiesUpdateLogic.IsTaskFinished();
                        break;
                }
            }

            return result;
        }

        private void SetAllDevicesOffline()
        {
            // The list is walked from the end, and each index is checked against the current
            // count, so entries removed while the loop runs are skipped instead of causing an
            // out-of-range read.
            for (var index = Devices.DeviceList.Count - 1; index >= 0; index--) {
                if (index >= Devices.DeviceList.Count) {
                    continue;
                }

                var device = Devices.DeviceList[index];
                if (device != null) {
                    device.HardwareDeviceState = DaliDeviceState.Offline;
                }
            }
        }

        private void MarkAllDevicesForRefresh()
        {
            if (_isDALIStandardOnly) {
                return;
            }

            // One timestamp is taken for the whole pass. Online devices become due for a state
            // update at once, while offline ones are deferred 30 seconds from now.
            var now = HighResolutionCounter.MicrosValue;

            for (var index = Devices.DeviceList.Count - 1; index >= 0; index--) {
                if (index >= Devices.DeviceList.Count) {
                    continue;
                }

                var device = Devices.DeviceList[index];
                if (device != null) {
                    device.NextStateUpdateTime = device.IsOnline
                        ? now
                        : HighResolutionCounter.AddSecondsToMicros(now, 30);
                }
            }
        }

        private void ToggleOnOff(byte shortAddress)
        {
            var device = (DaliStandardDevice)Devices.FindDeviceByShortAddress(DaliProtocolType.DaliStandard, shortAddress);
            if (device == null) {
                return;
            }

            // Off becomes the last active level and anything else becomes 0. For example, actual 0
            // with last active 180 gives 180, and actual 120 gives 0. Only the local property is
            // changed here.
            device.PropObjActualLevel.Value = device.PropObjActualLevel.Value == 0
                ? device.PropObjLastActiveLevel.Value
                : (byte)0;
        }

        private void TransmitIdentifyBroadcast(bool isOn)
        {
            if (isOn) {
                TransmitQueueLogic.Enqueue(new IdentifyOnCmdFrame(null, NextSequence, DaliAddressType.Broadcast, 0));
                return;
            }

            TransmitQueueLogic.Enqueue(new IdentifyOffCmdFrame(null, NextSequence, DaliAddressType.Broadcast, 0));
        }

        private void TransmitSyrovioIdentifyBroadcast()
        {
            TransmitQueueLogic.Enqueue(new SyrovioIdentifyCmdFrame(null, NextSequence, DaliAddressType.Broadcast, 0));
        }

        /// <summary>
        /// Options are added in argument order. Multi-step commands depend on that order, for
        /// example a DTR load before the store command that reads it.
        /// </summary>
        private CommandFrame CreateFrame(params CmdOption[] options)
        {
            var frame = new CommandFrame(null, NextSequence, null);
            foreach (var option in options) {
                frame.AddOption(option);
            }

            return frame;
        }

        /// <summary>
        /// Refresh info is always built for the standard protocol, whatever protocol the command
        /// named, using the command's address type and address.
        /// </summary>
        private static DaliDeviceAddressInfo CreateAddressInfo(DaliInstantDeviceCommand command, DaliDeviceAddressInfo.RefreshScope scope)
        {
            return new DaliDeviceAddressInfo(DaliProtocolType.DaliStandard, command.AddressType, command.Address, scope);
        }

        private void TransmitDirectInstantCommands()
        {
            // Drains the whole instant queue in one pass. Some commands only change local device
            // state, and the rest build one frame each, queued at the end of the switch.
            while (_daliInstantDeviceCommandQueue.TryDequeue(out var command)) {
                CommandFrame frame = null;

                switch (command.CommandType) {
                    // Both of these only touch the local device list and send nothing on the bus.
                    case DaliInstantDeviceCommand.InstantCommandType.BaseSetAllDevicesStateOffline:
                        SetAllDevicesOffline();
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.BaseMarkAllDeviceForRefreshState:
                        MarkAllDevicesForRefresh();
                        break;
                    // The identify value is read from the first value byte: 0 turns identify off
                    // and any other value turns it on. Address types other than single or
                    // broadcast are ignored.
                    case DaliInstantDeviceCommand.InstantCommandType.BaseIdentify:
                        if (command.AddressType == DaliAddressType.Single) {
                            SetSingleDeviceIdentifying(command.ProtocolType, command.Address, command.ValueAsByte0 != 0);
                        }
                        else if (command.AddressType == DaliAddressType.Broadcast) {
                            SetAllDevicesIdentifying(command.ProtocolType, command.ValueAsByte0 != 0);
                        }
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.BaseToggleOnOff:
                        if (command.AddressType == DaliAddressType.Single) {
                            ToggleOnOff(command.Address);
                        }
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue:
                        // These three set commands are built as dedicated frame types carrying the
                        // first value byte. The refresh scope on each frame tells the device model
                        // which property to read back.
                        frame = new SetArcPowerCmdFrame(null, NextSequence, command.AddressType, command.Address, command.ValueAsByte0) {
                            DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.ActualLevel)
                        };
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetFadeTime:
                        frame = new SetFadeTimeCmdFrame(null, NextSequence, command.AddressType, command.Address, command.ValueAsByte0) {
                            DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.FadeTime)
                        };
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetFadeRate:
                        frame = new SetFadeRateCmdFrame(null, NextSequence, command.AddressType, command.Address, command.ValueAsByte0) {
                            DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.FadeRate)
                        };
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdOff:
                        frame = CreateFrame(new OffCmdOption(command.AddressType, command.Address));
                        frame.DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.ActualLevel);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdUp:
                        frame = CreateFrame(new UpCmdOption(command.AddressType, command.Address));
                        frame.DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.LevelStep);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdDown:
                        frame = CreateFrame(new DownCmdOption(command.AddressType, command.Address));
                        frame.DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.LevelStep);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdStepUp:
                        frame = CreateFrame(new StepUpCmdOption(command.AddressType, command.Address));
                        frame.DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.LevelStep);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdStepDown:
                        frame = CreateFrame(new StepDownCmdOption(command.AddressType, command.Address));
                        frame.DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.LevelStep);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdStepDownAndOff:
                        frame = CreateFrame(new StepDownAndOffCmdOption(command.AddressType, command.Address));
                        frame.DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.LevelStep);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdOnAndStepUp:
                        frame = CreateFrame(new OnAndStepUpCmdOption(command.AddressType, command.Address));
                        frame.DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.LevelStep);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdRecallMaxLevel:
                        frame = CreateFrame(new RecallMaxLevelCmdOption(command.AddressType, command.Address));
                        frame.DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.ActualLevel);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdRecallMinLevel:
                        frame = CreateFrame(new RecallMinLevelCmdOption(command.AddressType, command.Address));
                        frame.DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.ActualLevel);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetMemberOfGroups:
                        // Group membership is written locally to every standard device the address
                        // resolves to, including group and broadcast matches. No frame is sent.
                        foreach (var device in Devices.DeviceList) {
                            if (!device.ResolvesAs(DaliProtocolType.DaliStandard, command.AddressType, command.Address)) {
                                continue;
                            }

                            (device as DaliStandardDevice)?.PropObjMemberOfGroups.SetValue(DaliEngineDefinitions.ChangeOrigin.Internal, command.ValueAsUint);
                        }
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetMinLevel:
                        // The level is first loaded into DTR, and the following store command
                        // writes it into the addressed devices. That is why the DTR option must
                        // come first.
                        frame = CreateFrame(new DTRCmdOption(command.ValueAsByte0),
                                            new SetMinLevelCmdOption(command.AddressType, command.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetMaxLevel:
                        frame = CreateFrame(new DTRCmdOption(command.ValueAsByte0),
                                            new SetMaxLevelCmdOption(command.AddressType, command.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetPowerOnLevel:
                        frame = CreateFrame(new DTRCmdOption(command.ValueAsByte0),
                                            new SetPowerLevelCmdOption(command.AddressType, command.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetSystemFailureLevel:
                        frame = CreateFrame(new DTRCmdOption(command.ValueAsByte0),
                                            new SetSystemFailureLevelCmdOption(command.AddressType, command.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetDimmingCurve:
                        // Device type 6 : Dimming Curve Selection
                        frame = CreateFrame(new DTRCmdOption(command.ValueAsByte0),
                                            new DeviceTypeCmdOption(6),
                                            new SelectDimmingCurveCmdOption(command.AddressType, command.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdGoToLastActiveLevel:
                        frame = CreateFrame(new GoToLastActiveLevelCmdOption(command.AddressType, command.Address));
                        frame.DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.ActualLevel);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdGoToScene:
                        frame = CreateFrame();
                        // Bit value 2 in ExtraData adds an enable-device-type-8 plus activate pair
                        // before the scene. Any nonzero ExtraData adds another enable before GO TO
                        // SCENE. For example, ExtraData 2 gives enable, activate, enable, scene; 1
                        // gives enable, scene; 0 gives the scene alone.
                        if ((command.ExtraData & 2) == 2) {
                            frame.AddOption(new DeviceTypeCmdOption(8));
                            frame.AddOption(new ActiveColorTypeCmdOption(command.AddressType, command.Address));
                        }
                        if (command.ExtraData > 0) {
                            frame.AddOption(new DeviceTypeCmdOption(8));
                        }
                        frame.AddOption(new GoToSceneCmdOption(command.AddressType, command.Address, command.ValueAsByte0));
                        frame.DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.Scene);
                        break;
                    // The temperature is carried in two bytes: the first value byte goes to DTR
                    // and the second to DTR1. Each extended command is preceded by enable device
                    // type 8, because that enable applies only to the next command.
                    case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorTemperature:
                        frame = CreateFrame(new DTRCmdOption(command.ValueAsByte0),
                                            new DTR1CmdOption(command.ValueAsByte1),
                                            new DeviceTypeCmdOption(8),
                                            new TemporaryColourTemperatureCmdOption(command.AddressType, command.Address),
                                            new DeviceTypeCmdOption(8),
                                            new ActiveColorTypeCmdOption(command.AddressType, command.Address));
                        frame.DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.Colour);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetMinColorTemperature:
                        // The same DTR and DTR1 value is stored twice under two DTR2 limit
                        // selectors, 3 then 1. The maximum-temperature case below uses 2 then 0.
                        frame = CreateFrame(new DTRCmdOption(command.ValueAsByte0),
                                            new DTR1CmdOption(command.ValueAsByte1),
                                            new DTR2CmdOption(3),
                                            new DeviceTypeCmdOption(8),
                                            new StoreColourTemperatureLimitCmdOption(command.AddressType, command.Address),
                                            new DTR2CmdOption(1),
                                            new DeviceTypeCmdOption(8),
                                            new StoreColourTemperatureLimitCmdOption(command.AddressType, command.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetMaxColorTemperature:
                        frame = CreateFrame(new DTRCmdOption(command.ValueAsByte0),
                                            new DTR1CmdOption(command.ValueAsByte1),
                                            new DTR2CmdOption(2),
                                            new DeviceTypeCmdOption(8),
                                            new StoreColourTemperatureLimitCmdOption(command.AddressType, command.Address),
                                            new DTR2CmdOption(0),
                                            new DeviceTypeCmdOption(8),
                                            new StoreColourTemperatureLimitCmdOption(command.AddressType, command.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorHsl:
                    {
                        // The packed uint is split into alpha, hue, saturation and lightness
                        // bytes. Alpha is not used, and the conversions below fix lightness at 1
                        // and scale hue and saturation from 0-255 to 0-1.
                        DaliGeneric.UIntToAhsl(command.ValueAsUint, out var alpha, out var hue, out var saturation, out var lightness);
                        var curveType = DaliBallastDimmingCurveType.Linear;
                        double red, green, blue, white;
                        // Bit value 1 in ExtraData selects the RGBW path, which also sends a white
                        // level.
                        var withWhite = (command.ExtraData & 1) == 1;

                        if (withWhite) {
                            DaliGeneric.HslToRgbw(hue / 255d, saturation / 255d, 1d, out red, out green, out blue, out white);
                            // The white share is the inverse of saturation, clamped to 0-1. For
                            // example, saturation 255 gives white 0, and saturation 0 gives full
                            // white 1.
                            white = DaliGeneric.CorrectValueByMinMax(1d - saturation / 255d, 0d, 1d);
                        }
                        else {
                            DaliGeneric.HslToRgb(hue / 255d, saturation / 255d, 1d, out red, out green, out blue);
                            white = DaliGeneric.CorrectValueByMinMax(lightness / 255d * (1d - saturation / 255d), 0d, 1d);
                        }

                        // Each channel fraction becomes a percentage and then an arc byte on a
                        // linear curve. Red, green and blue go into DTR, DTR1 and DTR2 ahead of
                        // the temporary RGB level command.
                        frame = CreateFrame(new DTRCmdOption(DaliGeneric.ConvertArcPercentToByte(curveType, red * 100d, false)),
                                            new DTR1CmdOption(DaliGeneric.ConvertArcPercentToByte(curveType, green * 100d, false)),
                                            new DTR2CmdOption(DaliGeneric.ConvertArcPercentToByte(curveType, blue * 100d, false)),
                                            new DeviceTypeCmdOption(8),
                                            new SetTemporaryRgbDimLevelCmdOption(command.AddressType, command.Address));

                        if (withWhite) {
                            frame.AddOption(new DTRCmdOption(DaliGeneric.ConvertArcPercentToByte(curveType, white * 100d, false)));
                            frame.AddOption(new DeviceTypeCmdOption(8));
                            frame.AddOption(new SetTemporaryWafDimLevelCmdOption(command.AddressType, command.Address));
                        }

                        // Only temporary colour values were set above. The closing
                        // enable-plus-activate applies them, so the colour change does not take
                        // effect without it.
                        frame.AddOption(new DeviceTypeCmdOption(8));
                        frame.AddOption(new ActiveColorTypeCmdOption(command.AddressType, command.Address));
                        frame.DeviceAddIndexInfo = CreateAddressInfo(command, DaliDeviceAddressInfo.RefreshScope.Colour);
                        break;
                    }
                }

                // Commands that only changed local state leave the frame null and send nothing.
                if (frame != null) {
                    TransmitQueueLogic.Enqueue(frame);
                }
            }
        }

        private void CommandProcessStarter()
        {
            logger.Info("Engine thread start - id : " + Id);
            ThreadState = DaliThreadState.Executing;

            // The loop chosen here runs until _stopEngine is set. The reset afterward leaves no
            // task or parameters behind for the next StartEngineThread.
            if (_isDALIStandardOnly) {
                FrameForwardingLoop();
            }
            else {
                MainProcessLoop();
            }

            _currentTask = EngineTaskType.Idle;
            _waitingTask = EngineTaskType.Idle;
            _taskParam = null;
            ThreadState = DaliThreadState.Stopped;
            logger.Info("Engine thread stop - Line : " + DisplayName + ", id : " + Id);
        }

        private void ProcessDeviceConfigActions()
        {
            // The stop flag is checked before every action, so a stop request leaves the remaining
            // actions queued. An action that throws ends this pass, and the rest are handled on
            // the next one.
            while (!_stopEngine && _deviceConfigActionParamQueue.TryDequeue(out var action)) {
                ProcessDeviceConfigAction(action);
            }
        }

        private void ProcessDeviceConfigAction(DeviceConfigActionParam action)
        {
            if (action == null) {
                return;
            }

            switch (action.Action) {
                case DeviceConfigActionParam.ActionEnum.ConfigAssign:
                {
                    // The incoming device ID is copied onto any live device at that address, even
                    // if no config exists yet.
                    var config = Configs.FindConfig(action.ProtocolType, action.ShortAddress);
                    var device = Devices.FindDeviceByShortAddress(action.ProtocolType, action.ShortAddress);
                    if (device != null) {
                        device.DeviceId = action.DeviceId;
                    }

                    var isNewConfig = false;
                    // A missing config is created only for the standard and Syrovio protocols. For
                    // other protocols the action does nothing further.
                    if (config == null) {
                        switch (action.ProtocolType) {
                            case DaliProtocolType.DaliStandard:
                                config = new DaliStandardDeviceConfig(action.ShortAddress, action.DeviceId, action.DeviceType);
                                isNewConfig = true;
                                break;
                            case DaliProtocolType.SyrovioInput:
                                config = new SyrovioInputDeviceConfig(action.ShortAddress, action.DeviceId, action.DeviceType);
                                isNewConfig = true;
                                break;
                        }
                    }

                    if (config != null) {
                        // Only a new standard config gets its properties initialized from the
                        // parameters before it is added. New and existing configs then get the
                        // same parameters applied through UpdateProperties.
                        if (isNewConfig) {
                            (config as DaliStandardDeviceConfig)?.InitializeProperties(action.ConfigParams);
                            Configs.AddConfig(config);
                        }

                        config.UpdateProperties(config.PropertyList, action.ConfigParams);
                    }
                    break;
                }
                case DeviceConfigActionParam.ActionEnum.ConfigRemove:
                    Configs.RemoveConfig(action.ProtocolType, action.ShortAddress);
                    break;
                case DeviceConfigActionParam.ActionEnum.ConfigClear:
                    Configs.ClearConfigs();
                    break;
                case DeviceConfigActionParam.ActionEnum.ConfigUpdate:
                {
                    // Only the member-of-groups entry is read, and the config is found by device
                    // ID. An action without that entry, or an unknown device ID, changes nothing.
                    var keyValuePair = action.ConfigParams.Find(x => x.Key == DaliDevicePropertyIds.PropIdMemberOfGroups);
                    if (keyValuePair != null) {
                        var config = (DaliStandardDeviceConfig)Configs.FindConfigByDeviceId(action.DeviceId, action.ProtocolType);
                        if (config != null) {
                            config.PropObjMemberOfGroups.Value = (uint)keyValuePair.Value;
                        }
                    }
                    break;
                }
                case DeviceConfigActionParam.ActionEnum.DeviceDelete:
                {
                    // The device is dropped locally first. Then DTR 255 is stored as the short
                    // address, which in DALI clears the device's short address so it becomes
                    // unaddressed.
                    Devices.RemoveDevice(action.ProtocolType, action.ShortAddress, false);
                    var frame = CreateFrame();
                    switch (action.ProtocolType) {
                        case DaliProtocolType.DaliStandard:
                            frame.AddOption(new DTRCmdOption(255));
                            frame.AddOption(new StoreDtrAsShortAddressCmdOption(DaliAddressType.Single, action.ShortAddress));
                            break;
                        case DaliProtocolType.SyrovioInput:
                            frame.AddOption(new SyrovioDTRCmdOption(255));
                            frame.AddOption(new SyrovioStoreDtrAsShortAddressCmdOption(DaliAddressType.Single, action.ShortAddress));
                            break;
                    }
                    TransmitQueueLogic.Enqueue(frame);
                    break;
                }
                case DeviceConfigActionParam.ActionEnum.DeviceChange:
                {
                    var keyValuePair = action.ConfigParams.Find(x => x.Key == "new_address");
                    // The new address must be a byte below 255. There must be a device at the old
                    // address and none at the new one, otherwise the request is silently ignored.
                    if (keyValuePair?.Value is byte newShortAddress && newShortAddress < 255) {
                        var device = Devices.FindDeviceByShortAddress(action.ProtocolType, action.ShortAddress);
                        var existingDevice = Devices.FindDeviceByShortAddress(action.ProtocolType, newShortAddress);
                        if (device != null && existingDevice == null) {
                            // The DTR value is built from the new short address in the protocol's
                            // address-byte form, before any local state is changed.
                            CmdOption.BuildAddressByte(DaliAddressType.Single, newShortAddress, true, action.ProtocolType, out var addressByte);
                            // The old config and device entry are removed rather than moved, so
                            // configuration assigned to the old address does not follow the device
                            // to its new address.
                            Configs.RemoveConfig(action.ProtocolType, action.ShortAddress);
                            Devices.RemoveDevice(action.ProtocolType, action.ShortAddress, false);

                            var frame = CreateFrame();
                            switch (action.ProtocolType) {
                                case DaliProtocolType.DaliStandard:
                                    frame.AddOption(new DTRCmdOption(addressByte));
                                    // The store command is sent to the old address, because that
                                    // is the address the device still answers to until the frame
                                    // takes effect.
                                    frame.AddOption(new StoreDtrAsShortAddressCmdOption(DaliAddressType.Single, action.ShortAddress));
                                    break;
                                case DaliProtocolType.SyrovioInput:
                                    frame.AddOption(new SyrovioDTRCmdOption(addressByte));
                                    frame.AddOption(new SyrovioStoreDtrAsShortAddressCmdOption(DaliAddressType.Single, action.ShortAddress));
                                    break;
                            }
                            TransmitQueueLogic.Enqueue(frame);
                            // The new device entry is added right away, before the frame has been
                            // transmitted, so the local list already shows the new address.
                            Devices.AddDevice(action.ProtocolType, newShortAddress);
                        }
                    }
                    break;
                }
                case DeviceConfigActionParam.ActionEnum.DeviceRescan:
                {
                    var device = Devices.FindDeviceByShortAddress(action.ProtocolType, action.ShortAddress);
                    if (device != null) {
                        device.NeedsRescan = true;
                    }
                    break;
                }
                case DeviceConfigActionParam.ActionEnum.DeviceRemove:
                    Devices.RemoveDevice(action.ProtocolType, action.ShortAddress, false);
                    break;
                case DeviceConfigActionParam.ActionEnum.DeviceReset:
                {
                    var device = Devices.FindDeviceByShortAddress(action.ProtocolType, action.ShortAddress);
                    if (device != null) {
                        // The sequence is: reset, pause, query reset state, terminate, pause.
                        // Marking the device for rescan afterward makes the engine read back the
                        // state the reset left.
                        var frame = CreateFrame();
                        switch (action.ProtocolType) {
                            case DaliProtocolType.DaliStandard:
                                frame.AddOption(new ResetCmdOption(DaliAddressType.Single, action.ShortAddress));
                                frame.AddOption(new PauseCmdOption());
                                frame.AddOption(new QueryResetStateCmdOption(DaliAddressType.Single, action.ShortAddress));
                                frame.AddOption(new TerminateCmdOption());
                                frame.AddOption(new PauseCmdOption());
                                break;
                            case DaliProtocolType.SyrovioInput:
                                frame.AddOption(new SyrovioResetCmdOption(DaliAddressType.Single, action.ShortAddress));
                                frame.AddOption(new SyrovioPauseCmdOption());
                                frame.AddOption(new SyrovioQueryResetStateCmdOption(DaliAddressType.Single, action.ShortAddress));
                                frame.AddOption(new SyrovioTerminateCmdOption());
                                frame.AddOption(new SyrovioPauseCmdOption());
                                break;
                        }
                        TransmitQueueLogic.Enqueue(frame);
                        device.NeedsRescan = true;
                    }
                    break;
                }
                default:
                    // An unlisted action throws. MainProcessLoop logs it, and actions still queued
                    // behind it wait for the next pass.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void UpdateDevicesPeriodically()
        {
            // Runs at most once every 100 ms, measured from when the previous run finished. Calls
            // in between return at once.
            if (_broadcastTimeCounter > HighResolutionCounter.MicrosValue) {
                return;
            }

            Devices.ProcessPending();
            _broadcastTimeCounter = CmdOption.AddMillisToMicros(HighResolutionCounter.MicrosValue, 100L);
        }

        private void ProcessTasks()
        {
            // Steps the current task's logic once per call. The frequency is set by how often
            // MainProcessLoop calls this.
            switch (_currentTask) {
                case EngineTaskType.ScanDevices:
                    DeviceScanQueueLogic.Process();
                    break;
                case EngineTaskType.AddressDevices:
                    DeviceAddressQueueLogic.Process();
                    break;
                case EngineTaskType.UpdateProperties:
                    DevicePropertiesUpdateLogic.Process();
                    break;
                case EngineTaskType.Idle:
                    break;
            }

            // When the task reports finished it becomes Idle. If nothing is waiting and the mode
            // is automatic, a fresh mode change is applied from its starting step. Otherwise the
            // flow chart advances along the finished step's jump target.
            if (IsCurrentTaskFinished()) {
                // current task ended, reset state
                _currentTask = EngineTaskType.Idle;

                if (_waitingTask == EngineTaskType.Idle && TaskManageMode != TaskManageType.Manual) {
                    if (!_manageTypeChanged) {
                        ApplyTaskManageType(_taskManageType);
                    }
                    else {
                        MoveToNextTaskItem();
                    }
                }
            }

            // transmit task setup
            if (_currentTask != EngineTaskType.Idle || _waitingTask == EngineTaskType.Idle) {
                return;
            }

            // The status event is raised before the logic starts. For example, in ContinuousLoop
            // mode a queued ScanDevices raises Scanning, runs the line scan, and once it is
            // finished the flow chart queues UpdateProperties, which raises Ready.
            switch (_waitingTask) {
                case EngineTaskType.ScanDevices:
                    raiseLineEngineChanged(DaliLineEngineEventArgs.DaliLineEngineEventType.Scanning, new DaliLineEngineEventArgs.DaliLineProgress(0, 0, 100));
                    DeviceScanQueueLogic.Start(_taskParam);
                    break;
                case EngineTaskType.AddressDevices:
                    raiseLineEngineChanged(DaliLineEngineEventArgs.DaliLineEngineEventType.Addressing, new DaliLineEngineEventArgs.DaliLineProgress(0, 0, 100));
                    DeviceAddressQueueLogic.Start(_taskParam);
                    break;
                case EngineTaskType.UpdateProperties:
                    raiseLineEngineChanged(DaliLineEngineEventArgs.DaliLineEngineEventType.Ready, null);
                    DevicePropertiesUpdateLogic.Start(_taskParam);
                    break;
                case EngineTaskType.Idle:
                    break;
            }

            // The waiting task is promoted and its parameters are handed over, so the next
            // SwitchToTask or flow-chart step can queue a new one.
            _currentTask = _waitingTask;
            _waitingTask = EngineTaskType.Idle;
            _taskParam = null;
        }

        private void MoveToNextTaskItem()
        {
            if (_taskManageType == TaskManageType.Manual) {
                return;
            }

            if (CurrentTaskItem == null) {
                return;
            }

            // The step being left gets its OnLeave before the jump target is entered. The jump
            // target is looked up from the root of the tree.
            CurrentTaskItem.OnLeave();

            var child = _taskDependencies.FindStep(CurrentTaskItem.JumpToId);

            // Detects entry into the polling step from a different step. Only on that transition
            // are stop requests cleared and polling started; staying on the polling step starts
            // nothing.
            var isStateOfStartPollingUpdateProperties = CurrentTaskItem.Id != FlowChart.StepId.PollingUpdateProperties &&
                                                        child.Id == FlowChart.StepId.PollingUpdateProperties;

            CurrentTaskItem = child;

            if (CurrentTaskItem == null) {
                return;
            }

            CurrentTaskItem.OnEnter();
            _waitingTask = child.TaskType;
            _taskParam = child.StartParams;

            if (!isStateOfStartPollingUpdateProperties) {
                return;
            }

            // Stop requests are cleared so later scan or address tasks are not stopped at once by
            // an old StopScanOrAddressDevices request.
            SetStopRequested(false);
            DevicePropertiesUpdateLogic.StartPolling();
        }

        private void ApplyTaskManageType(TaskManageType manageType)
        {
            // Marks that a mode was applied. After the queued task finishes, ProcessTasks advances
            // from this step instead of re-applying the mode.
            _manageTypeChanged = true;

            FlowChart taskItem;
            switch (manageType) {
                case TaskManageType.Manual:
                    taskItem = null;
                    break;
                case TaskManageType.ContinuousLoop:
                    taskItem = _taskDependencies.FindStep(FlowChart.StepId.ContinuousLoop);
                    break;
                case TaskManageType.ScanDevices:
                    taskItem = _taskDependencies.FindStep(FlowChart.StepId.ScanDevices);
                    break;
                case TaskManageType.ScanDevicesAndRemoveMultipleShortAddresses:
                    taskItem = _taskDependencies.FindStep(FlowChart.StepId.ScanDevicesAndRemoveMultipleShortAddresses);
                    break;
                case TaskManageType.AddressAllDevices:
                    taskItem = _taskDependencies.FindStep(FlowChart.StepId.AddressAllDevices);
                    break;
                case TaskManageType.AddressUnaddressedDevices:
                    taskItem = _taskDependencies.FindStep(FlowChart.StepId.ScanBeforeAddressing);
                    break;
                // This case maps to the same starting step as ContinuousLoop.
                case TaskManageType.StopScanOrAddressDevices:
                    taskItem = _taskDependencies.FindStep(FlowChart.StepId.ContinuousLoop);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(manageType), manageType, null);
            }

            CurrentTaskItem = taskItem;

            if (taskItem == null) {
                return;
            }

            // The step's task is queued, replacing any waiting one. The running task is not
            // interrupted and the new one starts only after it finishes.
            _waitingTask = taskItem.TaskType;
            _taskParam = taskItem.StartParams;
        }

        private void ToggleIdentifyBlink()
        {
            // Flips the broadcast identify on and off each time the toggle time passes. The next
            // toggle is half of IdentifyInterval later, read as milliseconds, so an interval of
            // 1000 would give 500 ms on and 500 ms off.
            if (_isIdentifying && _identifyIdleTicks < HighResolutionCounter.MicrosValue) {
                _deviceIdentifying = !_deviceIdentifying;
                TransmitIdentifyBroadcast(_deviceIdentifying);
                _identifyIdleTicks = CmdOption.AddMillisToMicros(HighResolutionCounter.MicrosValue, (long)(DaliStandardDevice.IdentifyInterval / 2));
            }
        }
    }
}
