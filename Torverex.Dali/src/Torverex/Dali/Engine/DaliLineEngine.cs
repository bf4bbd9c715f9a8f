/*
 * Runs the engine for one DALI bus line on its own worker thread, while callers on other threads
 * only push work into three bounded queues and pulse a wake-up event. The queues hold raw frames
 * from the controller, device configuration and address commands, and instant lighting commands.
 * On a real line, each pass of the thread runs the instant commands, the fault-test blinking, the
 * queued configuration commands and a timed cleanup, then feeds up to 30 controller frames to the
 * frame queue manager, running the controller operator and the task sequencer after each one. On a
 * virtual line, the loop echoes each frame back toward the controller and forwards any simulated
 * device response. Task scheduling walks a tree of task items built in the constructor, and a
 * pending task type is promoted only once the running task reports completion.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torverex.Base.Collections;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Dali.TaskItemModel;
using Torverex.Dali.TaskItemModel.Devices;
using Torverex.Dali.TaskItemModel.DevPropCalc;
using Torverex.Dali.TaskItemModel.DevPropScan;
using Torverex.Dali.TaskItemModel.IdTest;
using Torverex.Dali.TaskItemModel.Unaddr;
using Torverex.Dali.TaskItemModel.Vfl;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using log4net;

// ReSharper disable once CheckNamespace

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// DALI 控制器连接的每一个 DALI 总线网络线路引擎
    /// </summary>
    internal sealed class DaliLineEngine : IDaliLineEngine
    {
        /// <summary>
        /// Created in the constructor from the device proxy, with the controller operator
        /// registered as its observer; the engine thread pushes every dequeued controller frame
        /// into it.
        /// </summary>
        internal readonly FrameQueueManager FQueueMgr;
        internal readonly ControllerOperator COperator;
        /// <summary>
        /// The three task runners below share the engine; HandleSpecialTasksSeq ticks only the one
        /// whose kind matches _taskType, and IsAllTasksCompleted asks only that one.
        /// </summary>
        internal readonly TestDeviceTask TTask;
        internal readonly SearchTask STask;
        internal readonly ControllerBehaviorMimic CMimic;

        /// <summary>
        /// Frames arriving from the controller, created with a limit of 200; FrameReceived logs how
        /// many older entries were purged when the limit is hit.
        /// </summary>
        private readonly LimitedConcurrentQueue<IDaliCommandFrame> _commandFramesFromController;
        /// <summary>
        /// Configuration, address and reset commands, created with a limit of 1000, filled by the
        /// public methods below and drained on the engine thread by HandleAsyncDeviceCommands.
        /// </summary>
        private readonly LimitedConcurrentQueue<DaliAsyncDeviceCommand> _asyncDeviceCommands;
        /// <summary>
        /// Lighting and local-state commands, created with a limit of 100, filled by
        /// ExecuteDeviceInstantCommand and drained on the engine thread by HandleInstantCommands.
        /// </summary>
        private readonly LimitedConcurrentQueue<DaliInstantDeviceCommand> _instantDeviceCommands;

        private readonly DaliManager _engineManager;

        /// <summary>
        /// Root of the task tree built once by CreateTaskItemStruct; both SwitchToNextTaskItem and
        /// TaskAutoSwitching look nodes up through this root by id.
        /// </summary>
        private readonly TaskItem _globalTaskfItem;

        /// <summary>
        /// Chooses CurThreadRunningOffLine over CurThreadRunning in EngineThreadProc and makes
        /// ScheduleDevicesRefresh do nothing.
        /// </summary>
        private readonly bool _isVirtualLine;  // Virtual Line or Real Line
        private bool _isDisposed;
        private Thread _engineThread;
        /// <summary>
        /// Created unsignalled; both loops reset it right before a 50 ms wait, so a pulse wakes the
        /// thread early and without one the thread still polls every 50 ms.
        /// </summary>
        private readonly ManualResetEvent _engineSignal = new ManualResetEvent(false);
        /// <summary>
        /// Volatile because caller threads set it while the engine thread reads it between every
        /// step.
        /// </summary>
        private volatile bool _engineThreadStopSignal;

        /// <summary>
        /// _taskType is the task being ticked and _taskTypeWaiting the one queued next; the waiting
        /// one is only promoted by HandleSpecialTasksSeq once _taskType has gone back to None.
        /// </summary>
        private EngineTaskType _taskType, _taskTypeWaiting;
        /// <summary>
        /// Start parameters for the waiting task, handed to its Initialize call and then cleared in
        /// the same step.
        /// </summary>
        private EngineTaskBase.GenericMap _taskStartParamsWaiting;

        /// <summary>
        /// Starts at 1; GetNextMessageSeq hands out and advances it.
        /// </summary>
        private int _messageSeq;
        /// <summary>
        /// Deadline for the next SyncDeviceConfigs pass; 0 lets the first pass run at once.
        /// </summary>
        private long _nextCronMicroseconds;
        private volatile TaskManageType _taskManageMode;
        /// <summary>
        /// When true, a finished task is followed along its task item's jump chain; when false, the
        /// next finished task restarts at the entry node of the current manage mode instead.
        /// </summary>
        private bool _isAutoTaskEnabled;

        /// <summary>
        /// Set by SetAllFaultTestBit; while true, HandleFaultTestBit keeps flipping
        /// _faultTestBlinkOn and sends the matching identify start or stop.
        /// </summary>
        private bool _faultTestBit;
        private bool _faultTestBlinkOn;

        /// <summary>
        /// Microsecond deadline for the next blink flip; SetAllFaultTestBit puts it back to 0 so
        /// the first flip happens on the next pass.
        /// </summary>
        private long _faultTestNextActionMicros;

        private bool _unaddressedDevicesPresent;

        /// <summary>
        /// Lets LogLineEngineEvent drop a repeat of the same status event for the types it filters.
        /// </summary>
        private DaliLineEngineEventArgs.DaliLineEngineEventType _lastLineEngineEventType;

        private TaskItem _curTaskItem;

        private Guid _id;
        private byte _lineNo;
        private string _displayName;

        private static readonly ILog Log = LogManager.GetLogger(typeof(DaliLineEngine));

        public static bool IsDebugMode = false;

        /// <summary>
        /// LineNo of 255 (byte.MaxValue) marks the line as disconnected; the constructor and
        /// Disconnect set it, Connect replaces it.
        /// </summary>
        public bool IsConnected => LineNo < byte.MaxValue;

        /// <inheritdoc />
        public DaliLineEngine(DaliManager engineManager, Guid lineId, bool isVirtualLine = false)
        {
            // The manager is required because AssignDeviceConfig reads virtual group membership
            // from it.
            _engineManager = engineManager ?? throw new ArgumentNullException("engineManager");
            _isVirtualLine = isVirtualLine;
            ThreadState = DaliThreadState.Unstarted;
            // The device proxy is created before FQueueMgr, which takes it as a constructor
            // argument further down.
            Devices = new DevicesProxy(this);
            Configs = new DeviceConfigsProxy(this);
            Id = lineId;

            _isAutoTaskEnabled = true;

            _commandFramesFromController = new LimitedConcurrentQueue<IDaliCommandFrame>(200, true);
            _asyncDeviceCommands = new LimitedConcurrentQueue<DaliAsyncDeviceCommand>(1000, true);
            _instantDeviceCommands = new LimitedConcurrentQueue<DaliInstantDeviceCommand>(100, true);

            _taskType = EngineTaskType.None;
            _taskTypeWaiting = EngineTaskType.None;

            _messageSeq = 1;
            _nextCronMicroseconds = 0;
            _unaddressedDevicesPresent = false;

            // set taskmanage mode
            TaskManageMode = TaskManageType.None;

            // Needs Devices to exist, which is why the proxies are created earlier in this
            // constructor.
            FQueueMgr = new FrameQueueManager(Devices, "EngineThread-FQueueMgr");
            // Each of these components gets a reference back to this engine.
            COperator = new ControllerOperator(this);
            TTask = new TestDeviceTask(this);
            STask = new SearchTask(this);
            CMimic = new ControllerBehaviorMimic(this);

            // The engine begins with CurrentTaskItem at the root node, before any manage mode
            // picks an entry point.
            CreateTaskItemStruct(out _globalTaskfItem);
            CurrentTaskItem = _globalTaskfItem;

            LastLineEngineEventType = DaliLineEngineEventArgs.DaliLineEngineEventType.None;
            // Starts out disconnected until Connect supplies a real line number.
            LineNo = byte.MaxValue;

            // Makes the controller operator an observer of the frame queue manager.
            FQueueMgr.RegisterObserver(COperator);
        }

        /// <summary>
        /// Dispose logs the disconnect, then stops the thread while _isDisposed is still false,
        /// because StopEngineThread returns at once once the flag is set; only then are the event
        /// and the components disposed.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (_isDisposed)
                return;

            // LogLineEngineEvent drops this if the last event was already LineDisconnected, for
            // example after Disconnect.
            LogLineEngineEvent(DaliLineEngineEventArgs.DaliLineEngineEventType.LineDisconnected,
                new DaliLineEngineEventArgs.DaliLineProgress(0, 0, 100));

            StopEngineThread();

            _isDisposed = true;

            _engineSignal.Dispose();
            FQueueMgr.Dispose();
            Observer = null;
            COperator.Dispose();
            TTask.Dispose();
            STask.Dispose();
            CMimic.Dispose();
            Configs.Dispose();
            Devices.Dispose();
        }

        public DaliLineEngineEventArgs.DaliLineEngineEventType LastLineEngineEventType
        {
            get => _lastLineEngineEventType;
            private set => _lastLineEngineEventType = value;
        }

        /// <summary>
        /// Setting DeviceFaultTestLoop does not store that value; it only turns on loop mode in the
        /// search and test tasks, so the getter keeps returning the earlier mode. Any set also
        /// clears _isAutoTaskEnabled, so the next finished task restarts at the mode's entry node.
        /// </summary>
        public TaskManageType TaskManageMode
        {
            get { return _taskManageMode; }
            set
            {
                if (value == TaskManageType.DeviceFaultTestLoop)
                {
                    SetTasksLoopMode(true);
                }
                else _taskManageMode = value;

                _isAutoTaskEnabled = false;
            }
        }

        public TaskItem CurrentTaskItem
        {
            get { return _curTaskItem; }
            private set { _curTaskItem = value; }
        }

        public Guid Id
        {
            get => _id;
            set => _id = value;
        }

        public byte LineNo
        {
            get => _lineNo;
            internal set => _lineNo = value;
        }

        public string DisplayName
        {
            get => _displayName;
            set => _displayName = value;
        }

        /// <inheritdoc />
        public DevicesProxy Devices { get; }

        /// <inheritdoc />
        public DeviceConfigsProxy Configs { get; }

        /// <inheritdoc />
        public DaliThreadState ThreadState { get; private set; }

        /// <summary>
        /// The change event is raised only when the value actually changes, so setting the same
        /// value twice raises it once.
        /// </summary>
        public bool UnaddressedDevicesPresent
        {
            get => _unaddressedDevicesPresent;
            set
            {
                if (_unaddressedDevicesPresent == value) return;

                _unaddressedDevicesPresent = value;
                UnaddressedDevicesPresentChanged?.Invoke(this, _unaddressedDevicesPresent);
            }
        }

        /// <summary>
        /// Returns the current value and then advances it, so returned values stay between 1 and
        /// int.MaxValue - 1; when the counter has reached int.MaxValue it is put back to 1 instead
        /// of overflowing into negatives.
        /// </summary>
        internal int GetNextMessageSeq()
        {
            if (_messageSeq < int.MaxValue)
            {
                return _messageSeq++;
            }
            else
            {
                _messageSeq = 1;
                return _messageSeq;
            }
        }

        /// <summary>
        /// Held privately and exposed to callers only through the explicit IDaliLineEngine.Observer
        /// property and RegisterObserver; ForwardFrameToController sends frames to it.
        /// </summary>
        private IDaliLineEngineObserver Observer { get; set; }

        /// <inheritdoc />
        IDaliLineEngineObserver IDaliLineEngine.Observer
        {
            get => Observer;
            set => Observer = value;
        }

        /// <inheritdoc />
        public event EventHandler<DaliLineEngineEventArgs> LineEngineChanged;

        /// <inheritdoc />
        public event EventHandler<DaliDevicesEventArgs> DevicesChanged;

        /// <inheritdoc />
        public event EventHandler<DaliDevicesEventArgs> ConfigsChanged;

        /// <inheritdoc />
        public event EventHandler<DaliDevicePropertyEventArgs> DevicePropertyChanged;

        /// <inheritdoc />
        public event EventHandler<DaliInputSignalEventArgs> DeviceInputSignal;

        /// <inheritdoc />
        public event EventHandler<bool> UnaddressedDevicesPresentChanged;

        /// <summary>
        /// Wakes the engine thread early from its 50 ms wait.
        /// </summary>
        public void PulseEngineThread()
        {
            _engineSignal.Set();
        }

        /// <summary>
        /// The flag is written before the event is set, so the woken thread sees the stop request
        /// on its next check.
        /// </summary>
        public void SignalEngineThreadStop()
        {
            _engineThreadStopSignal = true;
            _engineSignal.Set();
        }

        /// <inheritdoc />
        public void Connect(byte lineNo)
        {
            // Reconnecting to the same line number does nothing; Connect(255) sets the sentinel,
            // so no LineConnected event is raised, but the data pull below is still queued.
            if (LineNo == lineNo) return;

            LineNo = lineNo;

            if (IsConnected)
                LogLineEngineEvent(DaliLineEngineEventArgs.DaliLineEngineEventType.LineConnected, null);

            // 连接DALI网络后，触发读取网络信息至本地数据库应用
            ExecuteDeviceInstantCommand(
                new DaliInstantDeviceCommand(DaliProtocolType.None, DaliAddressType.Controller, 0xFF,
                    DaliInstantDeviceCommand.InstantCommandType.PullNetworkDeviceData, 0u, 0));
        }

        /// <inheritdoc />
        public void Disconnect()
        {
            // Drops any pending task, forces the polling-loop mode (which clears the auto flag)
            // and then selects the LineCheck node, which re-enables the auto flag and queues that
            // node's task.
            if (LineNo == byte.MaxValue) return;

            LineNo = byte.MaxValue;

            LogLineEngineEvent(DaliLineEngineEventArgs.DaliLineEngineEventType.LineDisconnected, null);

            // 断开DALI网络，触发清除数据库数据变更
            ExecuteDeviceInstantCommand(
                new DaliInstantDeviceCommand(DaliProtocolType.None, DaliAddressType.Controller, 0xFF,
                    DaliInstantDeviceCommand.InstantCommandType.ClearLocalDevices, 0u, 0));

            _taskTypeWaiting = EngineTaskType.None;

            TaskManageMode = TaskManageType.DeviceStatusPollingLoop;

            SwitchToNextTaskItem(TaskManageMode);
        }

        /// <inheritdoc />
        public void OnDaliCommandFrameReceived(object sender, ValueEventArgs<IDaliCommandFrame> e)
        {
            // A null event argument is ignored; the frame itself is filtered in FrameReceived.
            if (e is null) return;

            FrameReceived(e.Value);
        }

        /// <inheritdoc />
        public void OnNeedDeviceRescan(object sender, EventArgs eventArgs)
        {
            // Replaces any pending task with the entry task of the current manage mode; a task
            // already running keeps going until it completes and the new one is promoted after it.
            _taskTypeWaiting = EngineTaskType.None;
            SwitchToNextTaskItem(TaskManageMode);
        }

        /// <inheritdoc />
        public void RegisterObserver(IDaliLineEngineObserver observer)
        {
            Observer = observer;
        }

        /// <inheritdoc />
        public void StartEngineThread()
        {
            // Stops any existing thread first and, unless called on that thread itself, waits for
            // it to exit fully, since StopEngineThread only waits 50 ms and joining the current
            // thread would never return. The stop flag is cleared only after that, so an old
            // thread cannot pick up the cleared flag. Failures are logged, not rethrown.
            Log.Debug($"DaliLine is starting thread engine [{DisplayName}] Id: {Id}");

            try
            {
                var previousThread = _engineThread;
                StopEngineThread();
                if (previousThread != null && previousThread != Thread.CurrentThread)
                    previousThread.Join();
                _engineThreadStopSignal = false;
                _engineThread = new Thread(EngineThreadProc) { Name = "DaliLineEngine" };
                _engineThread.Start();
            }
            catch (Exception e)
            {
                Log.Error($"DaliLine start thread engine [{DisplayName}] Id: {Id} Exception: {e.Message}");
            }
        }

        /// <inheritdoc />
        public void StopEngineThread()
        {
            // Does nothing after dispose. Otherwise it signals the stop, waits up to 50 ms, and in
            // the finally block resets the event and drops the thread reference so the next start
            // creates a fresh thread.
            if (_isDisposed)
                return;

            try
            {
                if (_engineThread != null)
                {
                    Log.Debug($"DaliLine is stopping thread engine [{DisplayName}] Id: {Id}");

                    SignalEngineThreadStop();
                    _engineThreadStopSignal = true;
                    _engineThread.Join(50);
                }
            }
            catch (Exception e)
            {
                Log.Error($"DaliLine stop thread engine [{DisplayName}] Id: {Id} Exception: {e.Message}");
                _engineThread?.Abort();
            }
            finally
            {
                _engineSignal.Reset();
                _engineThread = null;
            }
        }

        /// <summary>
        /// Idle means no task is running and none is queued to start.
        /// </summary>
        public bool IsTaskIdle()
        {
            return _taskType == EngineTaskType.None && _taskTypeWaiting == EngineTaskType.None;
        }

        public bool IsControllerBusy()
        {
            return COperator.IsBusy;
        }

        /// <summary>
        /// 切换DALI网络的自动维护任务
        /// </summary>
        /// <param name="taskType"></param>
        /// <param name="startParams"></param>
        public void SwitchToTask(EngineTaskType taskType, Dictionary<string, object> startParams)
        {
            // Only records the request; HandleSpecialTasksSeq starts it once the running task
            // completes, and a later call before that replaces it.
            _taskTypeWaiting = taskType;
            _taskStartParamsWaiting = new EngineTaskBase.GenericMap(startParams);
        }

        /// <summary>
        /// Identify is cleared on every device first, so afterwards the device found at the given
        /// address, if any, is the only one this call turned on; an unknown address or
        /// isIdentifying false leaves all of them off.
        /// </summary>
        public void SetSingleDeviceIdentifying(DaliProtocolType protocolType, byte shortAddress, bool isIdentifying)
        {
            foreach (var dev in Devices.DeviceList)
                dev.IsIdentifyEnabled = false;

            if (!isIdentifying) return;

            var daliDevice = Devices.GetDevice(protocolType, shortAddress);
            if (daliDevice != null)
            {
                daliDevice.IsIdentifyEnabled = true;
            }
        }

        /// <summary>
        /// Does nothing if the flag already has this value. Any change clears per-device identify
        /// and resets the blink deadline; DALI_1 starts or stops gear identify, DaliStandard only
        /// sends the input-device identify frames, and any other protocol does both.
        /// </summary>
        public void SetAllFaultTestBit(DaliProtocolType protocolType, bool faultTestBit)
        {
            if (_faultTestBit == faultTestBit) return;

            _faultTestBit = faultTestBit;

            foreach (var dev in Devices.DeviceList)
                dev.IsIdentifyEnabled = false;

            _faultTestNextActionMicros = 0;

            switch (protocolType)
            {
                case DaliProtocolType.DALI_1:
                    SetAllGearIdentify(faultTestBit);
                    return;
                case DaliProtocolType.DaliStandard:
                    StopInputDevicesIdentify();
                    return;
                default:
                    SetAllGearIdentify(faultTestBit);
                    StopInputDevicesIdentify();
                    return;
            }
        }

        public void ExecuteDeviceInstantCommand(DaliInstantDeviceCommand command)
        {
            // Instant commands are dropped without notice while a property scan or
            // unaddressed-device scan is running, or after dispose.
            if (_taskType == EngineTaskType.DevicesPropertiesScan
                || _taskType == EngineTaskType.UnaddressedDevicesScan
                || _isDisposed)
                return;

            _instantDeviceCommands.Enqueue(command);
            // Pulsed so the command runs in the next pass instead of waiting out the 50 ms poll.
            PulseEngineThread();
        }

        /// <summary>
        /// Queued with DALI_1 and address 0xFF; the handler finds the configuration by device id,
        /// not by address. Unlike the instant path, these enqueue methods do not pulse the thread,
        /// so they run on the next pass.
        /// </summary>
        public void UpdateMemberInGroupsDeviceConfig(Guid deviceId, uint memberInGroups)
        {
            var optParams = new List<DaliKeyValuePair>
            {
                new DaliKeyValuePair(DaliDevicePropertyIds.PropIdMemberOfGroups, memberInGroups)
            };
            _asyncDeviceCommands.Enqueue(new DaliAsyncDeviceCommand(DaliAsyncDeviceCommand.DeviceCommandType.GenerateMemberInGroupsConfigs,
                DaliProtocolType.DALI_1, 0xFF, deviceId, DaliDeviceType.Unknown, optParams));
        }

        /// <summary>
        /// 更新灯具配置
        /// </summary>
        /// <param name="protocolType"></param>
        /// <param name="shortAddress"></param>
        /// <param name="deviceId"></param>
        /// <param name="deviceType"></param>
        /// <param name="configParams"></param>
        public void AssignDeviceConfig(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType deviceType, List<DaliKeyValuePair> configParams)
        {
            // When the manager holds a group membership for this device, it overrides any group
            // entry in the caller's list or is appended to it, so the caller's list is changed in
            // place.
            if (configParams is null)
                throw new ArgumentNullException(nameof(configParams));

            if (_engineManager.GetVirtualDeviceMemberInGroupsConfig(deviceId, out uint memberInGroups))
            {
                var keyValue = configParams.Find(p => p.Key == DaliDevicePropertyIds.PropIdMemberOfGroups);
                if (keyValue != null)
                {
                    keyValue.Value = memberInGroups;
                }
                else
                    configParams.Add(new DaliKeyValuePair(DaliDevicePropertyIds.PropIdMemberOfGroups, memberInGroups));
            }

            _asyncDeviceCommands.Enqueue(new DaliAsyncDeviceCommand(DaliAsyncDeviceCommand.DeviceCommandType.ChangeDeviceConfig, protocolType, shortAddress, deviceId, deviceType, configParams));
        }

        public void RemoveDeviceConfig(DaliProtocolType protocolType, byte shortAddress)
        {
            // Removes only the stored configuration; the handler sends nothing on the bus.
            _asyncDeviceCommands.Enqueue(new DaliAsyncDeviceCommand(DaliAsyncDeviceCommand.DeviceCommandType.DeleteDeviceConfig, protocolType, shortAddress, Guid.Empty, DaliDeviceType.Unknown, null));
        }

        public void ClearDeviceConfigs(DaliProtocolType protocolType)
        {
            _asyncDeviceCommands.Enqueue(new DaliAsyncDeviceCommand(DaliAsyncDeviceCommand.DeviceCommandType.ClearDeviceConfigs, protocolType, 0xFF, Guid.Empty, DaliDeviceType.Unknown, null));
        }

        /// <summary>
        /// 删除执行器存储的短地址
        /// </summary>
        public void DeleteRealDeviceShortAddress(DaliProtocolType protocolType, byte shortAddress)
        {
            // The handler removes the device locally and then writes a new short address value to
            // the bus device, for both supported protocols.
            _asyncDeviceCommands.Enqueue(new DaliAsyncDeviceCommand(DaliAsyncDeviceCommand.DeviceCommandType.DeleteShortAddress, protocolType, shortAddress, Guid.Empty, DaliDeviceType.Unknown, null));
        }

        /// <summary>
        /// 恢复指定执行器出厂设置
        /// </summary>
        /// <param name="protocolType"></param>
        /// <param name="shortAddress"></param>
        public void ResetRealDevice(DaliProtocolType protocolType, byte shortAddress)
        {
            _asyncDeviceCommands.Enqueue(new DaliAsyncDeviceCommand(DaliAsyncDeviceCommand.DeviceCommandType.DeviceFactoryReset, protocolType, shortAddress, Guid.Empty, DaliDeviceType.Unknown, null));
        }

        /// <summary>
        /// 从本地设备列表中删除设备
        /// </summary>
        /// <param name="protocolType"></param>
        /// <param name="shortAddress"></param>
        public void RemoveRealDevice(DaliProtocolType protocolType, byte shortAddress)
        {
            // Only the local device entry is removed; no frame is sent.
            _asyncDeviceCommands.Enqueue(new DaliAsyncDeviceCommand(DaliAsyncDeviceCommand.DeviceCommandType.RemoveRealDevice, protocolType, shortAddress, Guid.Empty, DaliDeviceType.Unknown, null));
        }

        /// <summary>
        /// 修改执行器存储的短地址
        /// </summary>
        /// <param name="protocolType"></param>
        /// <param name="oldShortAddress"></param>
        /// <param name="newShortAddress"></param>
        public void ModifyRealDeviceShortAddress(DaliProtocolType protocolType, byte oldShortAddress, byte newShortAddress)
        {
            // The handler reads the new address from the "NewAddressValue" entry and requires it
            // to be a byte below 255.
            var optParams = new List<DaliKeyValuePair>
            {
                new DaliKeyValuePair("NewAddressValue", newShortAddress)
            };
            _asyncDeviceCommands.Enqueue(new DaliAsyncDeviceCommand(DaliAsyncDeviceCommand.DeviceCommandType.ModifyShortAddress, protocolType, oldShortAddress, Guid.Empty, DaliDeviceType.Unknown, optParams));
        }

        /// <summary>
        /// 重新查询单个设备数据
        /// </summary>
        /// <param name="protocolType"></param>
        /// <param name="shortAddress"></param>
        public void RescanRealDevice(DaliProtocolType protocolType, byte shortAddress)
        {
            var optParams = new List<DaliKeyValuePair>
            {
                new DaliKeyValuePair("AddressParam", shortAddress)
            };
            // The handler only sets NeedsRescan on the device found at this address; nothing
            // happens if no device is there.
            _asyncDeviceCommands.Enqueue(new DaliAsyncDeviceCommand(DaliAsyncDeviceCommand.DeviceCommandType.ReScanSingleDevice, protocolType, shortAddress, Guid.Empty, DaliDeviceType.Unknown, optParams));
        }

        /// <summary>
        /// Enqueues the dali command frame received from the peer DALI controller bus.
        /// </summary>
        /// <param name="frame">The frame.</param>
        public void FrameReceived(IDaliCommandFrame frame)
        {
            // Only frames headed to the ballasts on this engine's own line are accepted; null
            // frames, other directions, other line numbers and anything after dispose are dropped.
            if (frame == null || frame.Direction != SignalDirection.To_Ballast || _isDisposed) return;

            if (frame.LineNo != LineNo) return;

            int purgedCount = _commandFramesFromController.EnqueueAndCountLimitationRemovedObjects(frame);

            if (purgedCount > 0)
            {
                Log.Debug(
                    $"DaliLineEngine [{Id}-{DisplayName}] purge some frames from buffer queue of commands from controller, count: {purgedCount}");
            }

            PulseEngineThread();
        }

        /// <summary>
        /// Only From_Ballast frames are sent on, and each is stamped with this line's number before
        /// the observer gets it.
        /// </summary>
        public void ForwardFrameToController(IDaliCommandFrame frame)
        {
            if (frame == null || Observer == null) return;

            if (frame.Direction != SignalDirection.From_Ballast || _isDisposed) return;

            frame.LineNo = LineNo;
            Observer?.OnSendDaliFrameToController(Id, frame);
        }

        /// <summary>
        /// Loop for a virtual line: no task sequencing runs here; each queued controller frame is
        /// echoed back, passed to the frame queue manager, and any response produced by the
        /// simulated devices is forwarded once. Exceptions are swallowed so one bad frame does not
        /// stop the loop.
        /// </summary>
        private void CurThreadRunningOffLine()
        {
            while (!_engineThreadStopSignal)
            {
                try
                {
                    if (_engineThreadStopSignal)
                        break;

                    _engineSignal.Reset();
                    _engineSignal.WaitOne(50);

                    if (!_engineThreadStopSignal)
                    {
                        while (_commandFramesFromController.TryDequeue(out var frame))
                        {
                            // The echo copy keeps the data bytes, bit count, send-twice flag and
                            // priority but is stamped with fresh timestamps, no reflection state
                            // and the From_Ballast direction.
                            DaliCommandFrame receivedFrame =
                                new DaliCommandFrame(frame.Data[0], frame.Data[1], frame.Data[2], frame.BitCount,
                                    DateTime.Now.Ticks, frame.SendTwice, frame.CommandPriority,
                                    BusReflectionState.None, DaliCommandFrame.GetTickCount(), frame.LineNo,
                                    SignalDirection.From_Ballast);
                            ForwardFrameToController(receivedFrame);

                            // The second argument is true on this path and false on the real-line
                            // path.
                            FQueueMgr.EnqueueFrame(frame, true);
                            if (Devices.SendResponseFrame != null)
                            {
                                // DALI协议帧，从控制器发出，未收到响应之前，使用检测回路Bit5反射, 其它情况都是正常Bit5反射
                                if (Devices.SendResponseFrame.ReflectionState != BusReflectionState.DetectReflection)
                                    Devices.SendResponseFrame.ReflectionState = BusReflectionState.Normal;
                                // Turns the stored response into an outgoing frame on this line so
                                // ForwardFrameToController accepts it.
                                Devices.SendResponseFrame.Direction = SignalDirection.From_Ballast;
                                Devices.SendResponseFrame.LineNo = LineNo;

                                ForwardFrameToController(Devices.SendResponseFrame);
                                Devices.SendResponseFrame = null; // 响应信号仅触发一次
                            }

                            // Runs after every frame here, while the real-line loop does this at
                            // most every 100 ms in SyncDeviceConfigs.
                            Devices.CleanDidntAnswerDevice();
                        }
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Loop for a real line. Each pass runs queued local work in a fixed order, then collects
        /// controller frames and lets the controller operator and the active task advance.
        /// Exceptions are logged and the loop continues with the next pass.
        /// </summary>
        private void CurThreadRunning()
        {
            while (!_engineThreadStopSignal)
            {
                try
                {
                    if (_engineThreadStopSignal)
                        break;

                    _engineSignal.Reset();
                    _engineSignal.WaitOne(50);

                    // continue sends control back to the while condition, which then ends the
                    // loop.
                    if (_engineThreadStopSignal) continue;

                    // Step1: execute all tasks
                    HandleInstantCommands();
                    if (_engineThreadStopSignal) break;
                    HandleFaultTestBit();
                    HandleAsyncDeviceCommands();
                    SyncDeviceConfigs();
                    if (_engineThreadStopSignal) continue;

                    // Step2: Collect responses
                    int i = 0;
                    // At most 30 frames per pass; for example with 45 queued, 30 are handled now
                    // and the other 15 in the next pass, after the instant and async queues have
                    // been checked again.
                    for (; i < 30 && _commandFramesFromController.TryDequeue(out var frame); i++)
                    {
                        FQueueMgr.EnqueueFrame(frame, false);
                        if (_engineThreadStopSignal) break;

                        // The controller operator and the task sequencer run after every frame so
                        // replies are matched one frame at a time; nothing runs while the line is
                        // disconnected.
                        if (!_engineThreadStopSignal && IsConnected)
                        {
                            COperator.Process();
                            HandleSpecialTasksSeq();
                        }
                    }

                    // Without any incoming frame the operator and the active task still get one
                    // turn, so timeouts and task timers keep moving.
                    if (i == 0 && !_engineThreadStopSignal && IsConnected)
                    {
                        COperator.Process();
                        HandleSpecialTasksSeq();
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"DaliLine [{DisplayName}:{Id}] Exception: {e.Message}{Environment.NewLine}{e.StackTrace}");
                }
            }
        }

        /// <summary>
        /// Only queues the identify frames on the controller operator; they go out when the
        /// operator next processes.
        /// </summary>
        internal void IdentifyDevice(bool isEnabled, byte shortAddress)
        {
            if (isEnabled)
            {
                COperator.Enqueue(new StartIdentifyCommandFrames(null, GetNextMessageSeq(), DaliAddressType.Single, shortAddress));
                return;
            }

            COperator.Enqueue(new StopIdentifyCommandFrames(null, GetNextMessageSeq(), DaliAddressType.Single, shortAddress));
        }

        internal void IdentifyInputDevice(byte shortAddress)
        {
            COperator.Enqueue(new InputDeviceIdentifyCommandFrames(null, GetNextMessageSeq(), DaliAddressType.Single, shortAddress));
        }

        /// <summary>
        /// Urgent frames are queued ahead of normal ones, and the pulse gets them processed without
        /// waiting out the poll interval.
        /// </summary>
        internal void SendCommandFramesImmediately(CommandFrames cmdFrames)
        {
            COperator.EnqueueUrgent(cmdFrames);
            PulseEngineThread();
        }

        /// <summary>
        /// Builds the task tree; each node names its own id, the id it jumps to when done, the task
        /// kind to run and its start parameters. From LineCheck the chain runs to CheckStaus and
        /// then to LineSteady, a looping node with continuous mimicry; Maintain, ScenarioOnce,
        /// MainTaskAddressing and ScenarioContinue all jump to CheckStaus, MainTask jumps to
        /// MainTaskAddressing, and SearchDevice jumps to LineSteady.
        /// </summary>
        private void CreateTaskItemStruct(out TaskItem globalTaskfItem)
        {
            globalTaskfItem = new TaskItem(TaskItem.TaskItemId.LineReady, TaskItem.TaskItemId.LineCheck, EngineTaskType.None, null);

            var lineCheckTaskItem = globalTaskfItem.AddTaskItem(new TaskItem(TaskItem.TaskItemId.LineCheck, TaskItem.TaskItemId.CheckStaus, EngineTaskType.UnaddressedDevicesScan, new EngineTaskBase.GenericMap()
            {
                [TestDeviceTask.IsAutoTask] = false,
                [TestDeviceTask.Concern] = "Setup",
            }));

            lineCheckTaskItem.AddTaskItem(new TaskItem(TaskItem.TaskItemId.CheckStaus, TaskItem.TaskItemId.LineSteady, EngineTaskType.VirtualLampGroup, new EngineTaskBase.GenericMap()
            {
                [ControllerBehaviorMimic.Mode] = MimicMode.Initial,
            }));

            // LoopTaskItem is given no jump id here, unlike the plain task items, and gets a
            // reference to this engine.
            lineCheckTaskItem.AddTaskItem(new LoopTaskItem(TaskItem.TaskItemId.LineSteady, EngineTaskType.VirtualLampGroup, new EngineTaskBase.GenericMap()
            {
                [ControllerBehaviorMimic.Mode] = MimicMode.Continuous,
            }, this));

            lineCheckTaskItem.AddTaskItem(new TaskItem(TaskItem.TaskItemId.SearchDevice, TaskItem.TaskItemId.LineSteady, EngineTaskType.UnaddressedDevicesScan, new EngineTaskBase.GenericMap()
            {
                [TestDeviceTask.IsForceRescan] = true,
                [TestDeviceTask.IsAutoTask] = false,
            }));

            globalTaskfItem.AddTaskItem(new TaskItem(TaskItem.TaskItemId.Maintain, TaskItem.TaskItemId.CheckStaus, EngineTaskType.UnaddressedDevicesScan, new EngineTaskBase.GenericMap()
            {
                [TestDeviceTask.Concern] = "Setup",
            }));

            globalTaskfItem.AddTaskItem(new TaskItem(TaskItem.TaskItemId.ScenarioOnce, TaskItem.TaskItemId.CheckStaus, EngineTaskType.UnaddressedDevicesScan, new EngineTaskBase.GenericMap()
            {
                [TestDeviceTask.IsAutoTask] = true,
                [TestDeviceTask.Concern] = "Setup",
            }));

            var mainTaskItem = globalTaskfItem.AddTaskItem(new TaskItem(TaskItem.TaskItemId.MainTask, TaskItem.TaskItemId.MainTaskAddressing, EngineTaskType.UnaddressedDevicesScan, new EngineTaskBase.GenericMap()
            {
                [TestDeviceTask.Concern] = "Setup",
            }));

            mainTaskItem.AddTaskItem(new TaskItem(TaskItem.TaskItemId.MainTaskAddressing, TaskItem.TaskItemId.CheckStaus, EngineTaskType.DevicesPropertiesScan, new EngineTaskBase.GenericMap()
            {
                [SearchTask.AddressType] = DaliAddressType.Unknown,
            }));

            globalTaskfItem.AddTaskItem(new TaskItem(TaskItem.TaskItemId.ScenarioContinue, TaskItem.TaskItemId.CheckStaus, EngineTaskType.DevicesPropertiesScan, new EngineTaskBase.GenericMap()
            {
                [SearchTask.AddressType] = DaliAddressType.Controller,
            }));
        }

        /// <summary>
        /// For the listed status types, an event equal to the last one is dropped, so for example
        /// two Disconnect calls in a row raise LineDisconnected once; all other types are always
        /// raised. The last type is updated before handlers run.
        /// </summary>
        internal void LogLineEngineEvent(DaliLineEngineEventArgs.DaliLineEngineEventType lineEngineEventType, DaliLineEngineEventArgs.DaliLineProgress progress)
        {
            switch (lineEngineEventType)
            {
                case DaliLineEngineEventArgs.DaliLineEngineEventType.None:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.LineConnected:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.LineDisconnected:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.UnaddressedDevicesScanStarted:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.DevicesPropertiesScanStarted:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.VersionMemoryChanged:
                    if (LastLineEngineEventType == lineEngineEventType)
                        return;
                    break;
            }

            LastLineEngineEventType = lineEngineEventType;

            DaliLineEngineEventArgs beArgs = new DaliLineEngineEventArgs(lineEngineEventType, this, progress);
            LineEngineChanged?.Invoke(this, beArgs);
        }

        #region DeviceList change event handle

        internal void NotifyDevicesChanged(DaliDevicesEventArgs beArgs)
        {
            DevicesChanged?.Invoke(this, beArgs);
        }

        internal void NotifyDevicePropertyChanged(DaliDevicePropertyEventArgs beArgs)
        {
            // Property changes are only passed on when the argument allows external change events.
            if (beArgs.EnableExternalChangeEvent)
            {
                DevicePropertyChanged?.Invoke(this, beArgs);
            }
        }

        internal void NotifyConfigsChanged(DaliDevicesEventArgs beArgs)
        {
            ConfigsChanged?.Invoke(this, beArgs);
        }

        internal void NotifyDeviceInputSignal(DaliInputSignalEventArgs beArgs)
        {
            DeviceInputSignal?.Invoke(this, beArgs);
        }

        #endregion DeviceList change event handle

        #region Private Method

        /// <summary>
        /// Loop mode is applied to the search and test tasks together; TaskAutoSwitching turns it
        /// off again on entering LineSteady.
        /// </summary>
        private void SetTasksLoopMode(bool isLoopMode)
        {
            STask.IsLoopMode = isLoopMode;
            TTask.IsLoopMode = isLoopMode;
        }

        /// <summary>
        /// Reports whether the single task in _taskType is done; no task running counts as done,
        /// and an unlisted task kind counts as not done.
        /// </summary>
        private bool IsAllTasksCompleted()
        {
            bool isAllTaskCompleted = false;

            lock (new object())
            {
                switch (_taskType)
                {
                    case EngineTaskType.None:
                        isAllTaskCompleted = true;
                        break;
                    case EngineTaskType.UnaddressedDevicesScan:
                        isAllTaskCompleted = TTask.IsTaskCompleted();
                        break;
                    case EngineTaskType.DevicesPropertiesScan:
                        isAllTaskCompleted = STask.IsTaskCompleted();
                        break;
                    case EngineTaskType.VirtualLampGroup:
                        isAllTaskCompleted = CMimic.IsTaskCompleted();
                        break;
                }
            }
            return isAllTaskCompleted;
        }

        /// <summary>
        /// Walks the list from the end and skips any index past the current count in case the list
        /// shrinks during the walk; devices are marked offline, not removed.
        /// </summary>
        private void MarkAllDevicesOffline()
        {
            for (int i = Devices.DeviceList.Count - 1; i >= 0; i--)
            {
                if (i >= Devices.DeviceList.Count) continue;

                var dev = Devices.DeviceList[i];
                if (dev != null)
                    dev.DeviceState = DaliDeviceState.Offline;
            }
        }

        /// <summary>
        /// 将执行器上设备数据(如地址、属性等)，刷新到本地数据库
        /// </summary>
        private void ScheduleDevicesRefresh()
        {
            // On a virtual line nothing is scheduled, because there is no real bus to read from.
            if (_isVirtualLine) return;

            long nowMicros = HighResolutionCounter.Microseconds;
            // Online devices are due for refresh now and offline ones 30 seconds from now; for
            // example at 1,000,000 µs an offline device gets 31,000,000 µs.
            for (int i = Devices.DeviceList.Count - 1; i >= 0; i--)
            {
                if (i >= Devices.DeviceList.Count) continue;

                var dev = Devices.DeviceList[i];
                if (dev != null)
                    dev.NextRefreshMicros = dev.IsOnline ? nowMicros : TimeUtils.AddSecondsToMicros(nowMicros, 30L);
            }
        }

        /// <summary>
        /// Toggles only the local actual level value between 0 and the device's maximum level; no
        /// frame is sent here, and an unknown address does nothing.
        /// </summary>
        private void FlashDevice(byte address)
        {
            var gear = (DaliControlGear)Devices.GetDevice(DaliProtocolType.DALI_1, address);
            if (gear == null) return;

            gear.PropActualLevel.Value = gear.PropActualLevel.Value == 0 ? gear.PropMaxLevel.Value : (byte)0;
        }

        /// <summary>
        /// Sent with the Controller address type and address 0, the same form used for line-wide
        /// commands elsewhere in this file.
        /// </summary>
        private void SetAllGearIdentify(bool isEnabled)
        {
            if (isEnabled)
            {
                COperator.Enqueue(new StartIdentifyCommandFrames(null, GetNextMessageSeq(), DaliAddressType.Controller, 0));
                return;
            }

            COperator.Enqueue(new StopIdentifyCommandFrames(null, GetNextMessageSeq(), DaliAddressType.Controller, 0));
        }

        private void StopInputDevicesIdentify()
        {
            COperator.Enqueue(new InputDeviceIdentifyCommandFrames(null, GetNextMessageSeq(), DaliAddressType.Controller, 0));
        }

        /// <summary>
        /// Drains every queued instant command in order. Commands that only touch local state
        /// (offline marking, refresh scheduling, identify, flashing, group membership) build no
        /// frames; the others build one frame batch, usually with a refresh request naming what to
        /// read back, and queue it on the controller operator. Unlisted command types are skipped.
        /// </summary>
        private void HandleInstantCommands()
        {
            while (_instantDeviceCommands.TryDequeue(out var cmd))
            {
                CommandFrames cmdFrames = null;
                switch (cmd.CommandType)
                {
                    case DaliInstantDeviceCommand.InstantCommandType.ClearLocalDevices:
                        MarkAllDevicesOffline();
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.PullNetworkDeviceData:
                        ScheduleDevicesRefresh();
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.SetDeviceFaultTestBit:
                        // A single address sets identify for that device only, the controller
                        // address applies to all devices; other address types do nothing.
                        if (cmd.AddressType == DaliAddressType.Single)
                        {// set single device FaultTestBit
                            SetSingleDeviceIdentifying(cmd.ProtocolType, cmd.Address, cmd.ValueAsByte0 != 0);
                        }
                        else if (cmd.AddressType == DaliAddressType.Controller)
                        {// set all device FaultTestBit
                            SetAllFaultTestBit(cmd.ProtocolType, cmd.ValueAsByte0 != 0);
                        }
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.FlashDevice:
                        if (cmd.AddressType == DaliAddressType.Single)
                        {
                            FlashDevice(cmd.Address);
                        }
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.DeviceLightDimmingStandardArc:
                        cmdFrames = new ArcLevelCommandFrames(null, GetNextMessageSeq(), cmd.AddressType, cmd.Address, cmd.ValueAsByte0)
                        {
                            RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.ActualLevel)
                        };
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.DeviceLightDimmingNoFading:
                        cmdFrames = new ArcLevelNoFadingCommandFrames(null, GetNextMessageSeq(), cmd.AddressType, cmd.Address, cmd.ValueAsByte0)
                        {
                            RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.TargetLevel)
                        };
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.DeviceLightDimmingByPercent:
                        cmdFrames = new PercentLevelCommandFrames(null, GetNextMessageSeq(), cmd.AddressType, cmd.Address, cmd.ValueAsByte0)
                        {
                            RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.LevelPercent)
                        };
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.TurnOff:
                        cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        cmdFrames.Append(new OffFrame(cmd.AddressType, cmd.Address));
                        cmdFrames.RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.ActualLevel);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.SaveActualLevelAsMax:
                        cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        cmdFrames.Append(new SaveMaxLevelFrame(cmd.AddressType, cmd.Address));
                        cmdFrames.RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.Settings);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.SaveActualLevelAsMin:
                        cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        cmdFrames.Append(new SaveMinLevelFrame(cmd.AddressType, cmd.Address));
                        cmdFrames.RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.Settings);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.SaveActualLevelAsPowerOn:
                        cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        cmdFrames.Append(new SavePowerOnLevelFrame(cmd.AddressType, cmd.Address));
                        cmdFrames.RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.Settings);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.SaveActualLevelAsSystemFailure:
                        cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        cmdFrames.Append(new SaveSystemFailureLevelFrame(cmd.AddressType, cmd.Address));
                        cmdFrames.RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.Settings);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.ResetDevice:
                        cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        cmdFrames.Append(new ResetDeviceFrame(cmd.AddressType, cmd.Address));
                        cmdFrames.RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.Settings);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.RemoveFromAllGroups:
                        cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        cmdFrames.Append(new RemoveFromGroupsFrame(cmd.AddressType, cmd.Address));
                        cmdFrames.RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.Settings);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.RecallMaxLevel:
                        cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        cmdFrames.Append(new RecallMaxLevelFrame(cmd.AddressType, cmd.Address));
                        cmdFrames.RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.ActualLevel);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.RecallMinLevel:
                        cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        cmdFrames.Append(new RecallMinLevelFrame(cmd.AddressType, cmd.Address));
                        cmdFrames.RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.ActualLevel);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.SetMemberInGroups:
                        // Updates only the locally stored group membership of every matching gear
                        // device; nothing is sent on the bus.
                        foreach (var dev in Devices.DeviceList)
                        {
                            if (dev.IsAtDevice(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address))
                            {
                                (dev as DaliControlGear)?.PropObjMemberOfGroups.SetDaliValue(DaliDataSourceType.LocalDatabase, cmd.ValueAsUint);
                            }
                        }
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.SetMaxLevel:
                        // The level is first written to DTR0, and the set command that follows
                        // takes its value from there, so the two frames must stay in this order.
                        cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        cmdFrames.Append(new Dtr0Frame(cmd.ValueAsByte0));
                        cmdFrames.Append(new SetMaxLevelFrame(cmd.AddressType, cmd.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.SetMinLevel:
                        cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        cmdFrames.Append(new Dtr0Frame(cmd.ValueAsByte0));
                        cmdFrames.Append(new SetMinLevelFrame(cmd.AddressType, cmd.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.SetPowerOnLevel:
                        cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        cmdFrames.Append(new Dtr0Frame(cmd.ValueAsByte0));
                        cmdFrames.Append(new SetPowerOnLevelFrame(cmd.AddressType, cmd.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.SetSystemFailureLevel:
                        cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        cmdFrames.Append(new Dtr0Frame(cmd.ValueAsByte0));
                        cmdFrames.Append(new SetSystemFailureLevelFrame(cmd.AddressType, cmd.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.SelectDimmingCurve:
                        // The curve number goes into DTR0 and an enable-device-type frame is
                        // placed directly before the curve selection command.
                        cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        cmdFrames.Append(new Dtr0Frame(cmd.ValueAsByte0));
                        cmdFrames.Append(new EnableDeviceTypeFrame(6));
                        cmdFrames.Append(new SelectDimmingCurveFrame(cmd.AddressType, cmd.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.GoToLastActiveLevel:
                        cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        cmdFrames.Append(new GoToLastActiveLevelFrame(cmd.AddressType, cmd.Address));
                        cmdFrames.RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.ActualLevel);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.ModifyUnaddressDeviceAppDataForDim:
                        {
                            cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);

                            // ExtraData selects the prefix: with value 2 the batch is enable,
                            // activate, enable, direct arc power; with value 1 it is enable,
                            // direct arc power; with 0 only direct arc power is sent.
                            if ((cmd.ExtraData & 2) == 2)
                            {
                                cmdFrames.Append(new EnableDeviceTypeFrame(8));
                                cmdFrames.Append(new ActivateFrame(cmd.AddressType, cmd.Address));
                            }

                            if (cmd.ExtraData > 0)
                            {
                                cmdFrames.Append(new EnableDeviceTypeFrame(8));
                            }
                            cmdFrames.Append(new DirectArcPowerFrame(cmd.AddressType, cmd.Address, cmd.ValueAsByte0));
                            cmdFrames.RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.LevelAndColour);
                        }
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.SetUnaddressDevicePhysicalDoubleMinLogLevel:
                        {
                            cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                            // The two value bytes go into DTR0 and DTR1, are set as a temporary
                            // colour temperature and then applied by the activate frame.
                            cmdFrames.Append(new Dtr0Frame(cmd.ValueAsByte0));
                            cmdFrames.Append(new Dtr1Frame(cmd.ValueAsByte1));

                            cmdFrames.Append(new EnableDeviceTypeFrame(8));
                            cmdFrames.Append(new SetTemporaryColourTemperatureFrame(cmd.AddressType, cmd.Address));
                            cmdFrames.Append(new EnableDeviceTypeFrame(8));
                            cmdFrames.Append(new ActivateFrame(cmd.AddressType, cmd.Address));
                            cmdFrames.RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.Colour);
                        }
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.SetUnaddressDevicePhysicalDualMinSingleMaxLogLevel:
                        {
                            cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                            // Both limit stores take the same DTR0/DTR1 value and differ only in
                            // the DTR2 selector written before each, so the one value is stored as
                            // two limits.
                            cmdFrames.Append(new Dtr0Frame(cmd.ValueAsByte0));
                            cmdFrames.Append(new Dtr1Frame(cmd.ValueAsByte1));

                            cmdFrames.Append(new Dtr2Frame(3));
                            cmdFrames.Append(new EnableDeviceTypeFrame(8));
                            cmdFrames.Append(new StoreColourTemperatureLimitFrame(cmd.AddressType, cmd.Address));
                            cmdFrames.Append(new Dtr2Frame(1));
                            cmdFrames.Append(new EnableDeviceTypeFrame(8));
                            cmdFrames.Append(new StoreColourTemperatureLimitFrame(cmd.AddressType, cmd.Address));
                        }
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.SetUnaddressDevicePhysicalMinSingleMaxLogLevel:
                        {
                            cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                            cmdFrames.Append(new Dtr0Frame(cmd.ValueAsByte0));
                            cmdFrames.Append(new Dtr1Frame(cmd.ValueAsByte1));

                            cmdFrames.Append(new Dtr2Frame(2));
                            cmdFrames.Append(new EnableDeviceTypeFrame(8));
                            cmdFrames.Append(new StoreColourTemperatureLimitFrame(cmd.AddressType, cmd.Address));
                            cmdFrames.Append(new Dtr2Frame(0));
                            cmdFrames.Append(new EnableDeviceTypeFrame(8));
                            cmdFrames.Append(new StoreColourTemperatureLimitFrame(cmd.AddressType, cmd.Address));
                        }
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.SetUnaddressDeviceRgbWValue:
                        {
                            // The packed value is split into four bytes; hue and saturation drive
                            // the colour with lightness held at 1. In RGBW mode white is 1 -
                            // s/255, for example s = 255 gives no white and s = 0 full white; in
                            // RGB mode a white value is computed as well but is only sent in RGBW
                            // mode.
                            DaliGeneric.UIntToAhsl(cmd.ValueAsUint, out byte a, out byte h, out byte s, out byte l);
                            var curveType = DaliBallastDimmingCurveType.Linear;
                            double rr, rg, rb, rw;
                            if ((cmd.ExtraData & 0x01) == 0x01)
                            {// RGBW
                                DaliGeneric.HslToRgbw(h / 255d, s / 255d, 1d, out rr, out rg, out rb, out rw);
                                rw = DaliGeneric.CorrectValueByMinMax(1d - s / 255d, 0d, 1d);
                            }
                            else
                            {// RGB
                                DaliGeneric.HslToRgb(h / 255d, s / 255d, 1d, out rr, out rg, out rb);
                                rw = DaliGeneric.CorrectValueByMinMax(l / 255d * (1d - s / 255d), 0d, 1d);
                            }

                            cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                            // Each 0..1 channel is scaled to a percent and converted to a byte
                            // using the linear curve, and the three bytes fill DTR0 to DTR2 before
                            // the temporary RGB command.
                            cmdFrames.Append(new Dtr0Frame(DaliGeneric.ConvertArcPercentToByte(curveType, rr * 100d, false)));
                            cmdFrames.Append(new Dtr1Frame(DaliGeneric.ConvertArcPercentToByte(curveType, rg * 100d, false)));
                            cmdFrames.Append(new Dtr2Frame(DaliGeneric.ConvertArcPercentToByte(curveType, rb * 100d, false)));

                            cmdFrames.Append(new EnableDeviceTypeFrame(8));
                            cmdFrames.Append(new SetTemporaryRgbFrame(cmd.AddressType, cmd.Address));
                            // In RGBW mode DTR0 is reused for white after the RGB command has
                            // taken its values, followed by the temporary white command.
                            if ((cmd.ExtraData & 0x01) == 0x01)
                            {
                                cmdFrames.Append(new Dtr0Frame(DaliGeneric.ConvertArcPercentToByte(curveType, rw * 100d, false)));
                                cmdFrames.Append(new EnableDeviceTypeFrame(8));
                                cmdFrames.Append(new SetTemporaryWhiteFrame(cmd.AddressType, cmd.Address));
                            }

                            cmdFrames.Append(new EnableDeviceTypeFrame(8));
                            cmdFrames.Append(new ActivateFrame(cmd.AddressType, cmd.Address));
                            cmdFrames.RefreshRequest = new DeviceRefreshRequest(DaliProtocolType.DALI_1, cmd.AddressType, cmd.Address, DeviceRefreshRequest.RefreshType.Colour);
                        }
                        break;
                }

                // Commands that only changed local state leave cmdFrames null, so nothing is
                // queued for them.
                if (cmdFrames != null)
                {
                    COperator.Enqueue(cmdFrames);
                }
            }
        }

        /// <summary>
        /// Entry point of the engine thread; after the loop ends, the running and waiting task
        /// state is cleared so a restarted thread begins with no task.
        /// </summary>
        private void EngineThreadProc()
        {
            Log.Info($"DaliLine engine thread started, Id: {Id}");
            ThreadState = DaliThreadState.Running;

            if (_isVirtualLine)
                CurThreadRunningOffLine();
            else
                CurThreadRunning();

            _taskType = EngineTaskType.None;
            _taskTypeWaiting = EngineTaskType.None;
            _taskStartParamsWaiting = null;
            ThreadState = DaliThreadState.Stopped;
            Log.Info($"DaliLine engine thread stopped [{DisplayName}] Id: {Id}");
        }

        private void HandleAsyncDeviceCommands()
        {
            // The stop flag is checked between commands, so on stop the rest stay queued.
            while (!_engineThreadStopSignal && _asyncDeviceCommands.TryDequeue(out var cmd))
            {
                HandleAsyncDeviceCommand(cmd);
            }
        }

        /// <summary>
        /// 通用命令执行器, 设备配置与地址等指令
        /// </summary>
        /// <param name="cmd"></param>
        private void HandleAsyncDeviceCommand(DaliAsyncDeviceCommand cmd)
        {
            if (cmd == null)
                return;

            switch (cmd.CommandType)
            {
                case DaliAsyncDeviceCommand.DeviceCommandType.ChangeDeviceConfig:
                    {
                        // Looks up both the stored configuration and the live device at this
                        // address; the live device takes over the command's device id.
                        var dev = Configs.FindDeviceConfig(cmd.ProtocolType, cmd.Address);
                        var realDevice = Devices.GetDevice(cmd.ProtocolType, cmd.Address);

                        if (realDevice != null) realDevice.DeviceId = cmd.DeviceId;

                        bool isNewConfig = false;
                        // A missing configuration is created only for DALI_1 and DaliStandard; for
                        // any other protocol the command is dropped.
                        if (dev == null)
                        {
                            switch (cmd.ProtocolType)
                            {
                                case DaliProtocolType.DALI_1:
                                    dev = new DaliDeviceConfig(cmd.Address, cmd.DeviceId, cmd.DeviceType);
                                    isNewConfig = true;
                                    break;
                                case DaliProtocolType.DaliStandard:
                                    dev = new Dt8DeviceConfig(cmd.Address, cmd.DeviceId, cmd.DeviceType);
                                    isNewConfig = true;
                                    break;
                            }
                        }

                        if (dev == null) break;

                        // A new configuration gets the parameters merged in and is registered, and
                        // both new and existing ones then get the parameters applied through
                        // ModifyDeviceConfigs.
                        if (isNewConfig)
                        {
                            (dev as DaliDeviceConfig)?.IntegrateDeviceConfigs(cmd.ConfigParams);
                            Configs.AddDeviceConfig(dev);
                        }

                        dev.ModifyDeviceConfigs(dev.DeviceId, cmd.ConfigParams);
                        return;
                    }

                case DaliAsyncDeviceCommand.DeviceCommandType.DeleteDeviceConfig:
                    Configs.RemoveDeviceConfig(cmd.ProtocolType, cmd.Address);
                    return;

                case DaliAsyncDeviceCommand.DeviceCommandType.ClearDeviceConfigs:
                    Configs.RemoveAllDeviceConfigs();
                    return;

                case DaliAsyncDeviceCommand.DeviceCommandType.GenerateMemberInGroupsConfigs:
                    // The group value is only written when the parameter is present and a DALI
                    // configuration exists for this device id; otherwise the command does nothing.
                    var keyValue = cmd.ConfigParams.Find(p => p.Key == DaliDevicePropertyIds.PropIdMemberOfGroups);
                    if (keyValue != null)
                    {
                        var deviceConfig = (DaliDeviceConfig)Configs.FindDeviceConfig(cmd.DeviceId, cmd.ProtocolType);
                        if (deviceConfig != null)
                        {
                            deviceConfig.PropMemberOfGroups.ConfigValue = (uint)keyValue.Value;
                            return;
                        }
                    }

                    break;

                case DaliAsyncDeviceCommand.DeviceCommandType.DeleteShortAddress:
                    {
                        // The local device is removed before the frames are queued, so it is no
                        // longer in the list while the bus command is pending.
                        Devices.RemoveDevice(cmd.ProtocolType, cmd.Address, false);

                        var cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                        switch (cmd.ProtocolType)
                        {
                            case DaliProtocolType.DALI_1:
                                cmdFrames.Append(new Dtr0Frame(0xFF));
                                cmdFrames.Append(new SetShortAddressFrame(DaliAddressType.Single, cmd.Address));
                                break;
                            case DaliProtocolType.DaliStandard:
                                cmdFrames.Append(new InputDeviceDtr0Frame(0xFF));
                                cmdFrames.Append(new InputDeviceSetShortAddressFrame(DaliAddressType.Single, cmd.Address));
                                break;
                        }
                        COperator.Enqueue(cmdFrames);
                    }
                    return;

                case DaliAsyncDeviceCommand.DeviceCommandType.ModifyShortAddress:
                    {
                        var addressParam = cmd.ConfigParams.Find(p => p.Key == "NewAddressValue");
                        // Requires a new address below 255, an existing device at the old address
                        // and no device already at the new one; if any check fails nothing is
                        // changed.
                        if (addressParam?.Value is byte newAddressValue && newAddressValue < 255)
                        {
                            var dev = Devices.GetDevice(cmd.ProtocolType, cmd.Address);
                            var otherDev = Devices.GetDevice(cmd.ProtocolType, newAddressValue);
                            if (dev != null && otherDev == null)
                            {
                                byte deltaVal;
                                // The new address is converted to the value written into DTR0; the
                                // set-short-address frame is addressed to the old address, which
                                // still reaches the device.
                                DaliFrame.ConvertDaliAddressToValue(DaliAddressType.Single, newAddressValue, true, cmd.ProtocolType, out deltaVal);
                                Configs.RemoveDeviceConfig(cmd.ProtocolType, cmd.Address);
                                Devices.RemoveDevice(cmd.ProtocolType, cmd.Address, false);

                                var cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                                switch (cmd.ProtocolType)
                                {
                                    case DaliProtocolType.DALI_1:
                                        cmdFrames.Append(new Dtr0Frame(deltaVal));
                                        cmdFrames.Append(new SetShortAddressFrame(DaliAddressType.Single, cmd.Address));
                                        break;
                                    case DaliProtocolType.DaliStandard:
                                        cmdFrames.Append(new InputDeviceDtr0Frame(deltaVal));
                                        cmdFrames.Append(new InputDeviceSetShortAddressFrame(DaliAddressType.Single, cmd.Address));
                                        break;
                                }
                                COperator.Enqueue(cmdFrames);

                                // The device is registered as pending at its new address after its
                                // old local entry and configuration were removed.
                                Devices.AddPendingDevice(cmd.ProtocolType, newAddressValue);
                                return;
                            }
                        }
                    }
                    break;

                case DaliAsyncDeviceCommand.DeviceCommandType.ReScanSingleDevice:
                    {
                        var dev = Devices.GetDevice(cmd.ProtocolType, cmd.Address);
                        if (dev != null)
                        {
                            dev.NeedsRescan = true;
                            return;
                        }
                    }
                    break;

                case DaliAsyncDeviceCommand.DeviceCommandType.RemoveRealDevice:
                    Devices.RemoveDevice(cmd.ProtocolType, cmd.Address, false);
                    return;

                case DaliAsyncDeviceCommand.DeviceCommandType.DeviceFactoryReset:
                    {
                        var dev = Devices.GetDevice(cmd.ProtocolType, cmd.Address);
                        if (dev != null)
                        {
                            // The reset is followed by a pause, a reset-state query and further
                            // pauses, and the device is marked for rescan so its data is read
                            // again afterwards; an unknown address does nothing.
                            var cmdFrames = new CommandFrames(null, GetNextMessageSeq(), null);
                            switch (cmd.ProtocolType)
                            {
                                case DaliProtocolType.DALI_1:
                                    cmdFrames.Append(new FactoryResetFrame(DaliAddressType.Single, cmd.Address));
                                    cmdFrames.Append(new PauseFrame());
                                    cmdFrames.Append(new QueryResetStateFrame(DaliAddressType.Single, cmd.Address));
                                    cmdFrames.Append(new LongPauseFrame());
                                    cmdFrames.Append(new PauseFrame());
                                    break;
                                case DaliProtocolType.DaliStandard:
                                    cmdFrames.Append(new InputDeviceFactoryResetFrame(DaliAddressType.Single, cmd.Address));
                                    cmdFrames.Append(new InputDevicePauseFrame());
                                    cmdFrames.Append(new InputDeviceQueryResetStateFrame(DaliAddressType.Single, cmd.Address));
                                    cmdFrames.Append(new InputDeviceLongPauseFrame());
                                    cmdFrames.Append(new InputDevicePauseFrame());
                                    break;
                            }
                            COperator.Enqueue(cmdFrames);
                            dev.NeedsRescan = true;
                            return;
                        }
                    }
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Runs at most once every 100 ms; for example a pass at 5,000,000 µs sets the next allowed
        /// pass to 5,100,000 µs.
        /// </summary>
        private void SyncDeviceConfigs()
        {
            if (_nextCronMicroseconds > HighResolutionCounter.Microseconds) return;

            Devices.CleanDidntAnswerDevice();
            _nextCronMicroseconds = DaliFrame.AddMillisecondsToMicros(HighResolutionCounter.Microseconds, 100L);
        }

        /// <summary>
        /// Ticks the running task, then clears it once complete. If nothing is waiting and a manage
        /// mode is set, the next task is chosen by following the task item's jump when auto
        /// switching is on, or by restarting at the mode's entry node when it is off. A waiting
        /// task is then started in the same call: the matching start event is raised, the task is
        /// initialized with the waiting parameters and it becomes the running task.
        /// </summary>
        private void HandleSpecialTasksSeq()
        {
            switch (_taskType)
            {
                case EngineTaskType.UnaddressedDevicesScan:
                    TTask.OnTimer();
                    break;
                case EngineTaskType.DevicesPropertiesScan:
                    STask.OnTimer();
                    break;
                case EngineTaskType.VirtualLampGroup:
                    CMimic.OnTimer();
                    break;
                case EngineTaskType.None:
                    break;
            }

            if (IsAllTasksCompleted())
            {
                _taskType = EngineTaskType.None;
                // A task queued from outside, for example by SwitchToTask, takes priority, and the
                // tree is not advanced in that case.
                if (_taskTypeWaiting == EngineTaskType.None
                    && TaskManageMode != TaskManageType.None)
                {
                    if (!_isAutoTaskEnabled)
                    {
                        SwitchToNextTaskItem(_taskManageMode);
                    }
                    else
                    {   // 任务间切换为自动化时序
                        TaskAutoSwitching();
                    }
                }
            }

            // 某项任务已挂起, 立即切换之
            if (_taskType == EngineTaskType.None && _taskTypeWaiting != EngineTaskType.None)
            {
                switch (_taskTypeWaiting)
                {
                    case EngineTaskType.UnaddressedDevicesScan:
                        LogLineEngineEvent(DaliLineEngineEventArgs.DaliLineEngineEventType.UnaddressedDevicesScanStarted,
                            new DaliLineEngineEventArgs.DaliLineProgress(0, 0, 100));
                        TTask.Initialize(_taskStartParamsWaiting);
                        break;
                    case EngineTaskType.DevicesPropertiesScan:
                        LogLineEngineEvent(DaliLineEngineEventArgs.DaliLineEngineEventType.DevicesPropertiesScanStarted,
                            new DaliLineEngineEventArgs.DaliLineProgress(0, 0, 100));
                        STask.Initialize(_taskStartParamsWaiting);
                        break;
                    case EngineTaskType.VirtualLampGroup:
                        LogLineEngineEvent(DaliLineEngineEventArgs.DaliLineEngineEventType.None, null);
                        CMimic.Initialize(_taskStartParamsWaiting);
                        break;
                    case EngineTaskType.None:
                        break;
                }
                _taskType = _taskTypeWaiting;
                _taskTypeWaiting = EngineTaskType.None;
                _taskStartParamsWaiting = null;
            }
        }

        /// <summary>
        /// Ends the current node, moves to the node it jumps to, starts it and queues its task.
        /// Entering LineSteady from any other node turns loop mode off and resets the mimic cycle,
        /// so that happens once on entry rather than on every repeat of LineSteady.
        /// </summary>
        private void TaskAutoSwitching()
        {
            if (_taskManageMode == TaskManageType.None)
                return;

            if (CurrentTaskItem == null)
                return;

            CurrentTaskItem.End();

            var tmpTaskItem = _globalTaskfItem.FindTaskItem(CurrentTaskItem.JumpToId);
            bool isTaskChangedSeq = CurrentTaskItem.Id != TaskItem.TaskItemId.LineSteady && tmpTaskItem.Id == TaskItem.TaskItemId.LineSteady;

            CurrentTaskItem = tmpTaskItem;

            if (CurrentTaskItem == null) return;

            CurrentTaskItem.Start();

            _taskTypeWaiting = tmpTaskItem.TaskType;
            _taskStartParamsWaiting = tmpTaskItem.StartParams;

            if (isTaskChangedSeq)
            {
                SetTasksLoopMode(false);
                CMimic.ResetCycle();
            }
        }

        /// <summary>
        /// Maps the manage mode to its entry node; the polling loop and the fault-test loop both
        /// enter at LineCheck. None clears the current node and leaves any waiting task untouched.
        /// The auto flag is set so later completions follow the jump chain.
        /// </summary>
        private void SwitchToNextTaskItem(TaskManageType taskManageType)
        {
            _isAutoTaskEnabled = true;
            // 切换任务点

            TaskItem newTaskItem;
            switch (taskManageType)
            {
                case TaskManageType.None:
                    newTaskItem = null;
                    break;
                case TaskManageType.DeviceStatusPollingLoop:
                    newTaskItem = _globalTaskfItem.FindTaskItem(TaskItem.TaskItemId.LineCheck);
                    break;
                case TaskManageType.DeviceDataReadFromNetwork:
                    newTaskItem = _globalTaskfItem.FindTaskItem(TaskItem.TaskItemId.Maintain);
                    break;
                case TaskManageType.DeviceScenarioOnceLoop:
                    newTaskItem = _globalTaskfItem.FindTaskItem(TaskItem.TaskItemId.ScenarioOnce);
                    break;
                case TaskManageType.DeviceScenarioContinueLoop:
                    newTaskItem = _globalTaskfItem.FindTaskItem(TaskItem.TaskItemId.ScenarioContinue);
                    break;
                case TaskManageType.DeviceMainTask:
                    newTaskItem = _globalTaskfItem.FindTaskItem(TaskItem.TaskItemId.MainTask);
                    break;
                case TaskManageType.DeviceFaultTestLoop:
                    newTaskItem = _globalTaskfItem.FindTaskItem(TaskItem.TaskItemId.LineCheck);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(taskManageType), taskManageType, null);
            }
            CurrentTaskItem = newTaskItem;
            if (newTaskItem == null) return;

            _taskTypeWaiting = newTaskItem.TaskType;
            _taskStartParamsWaiting = newTaskItem.StartParams;
        }

        /// <summary>
        /// 故障测试, 周期性切换所有设备的识别信号
        /// </summary>
        private void HandleFaultTestBit()
        {
            if (_faultTestBit && _faultTestNextActionMicros < HighResolutionCounter.Microseconds)
            {
                _faultTestBlinkOn = !_faultTestBlinkOn;
                SetAllGearIdentify(_faultTestBlinkOn);
                _faultTestNextActionMicros = DaliFrame.AddMillisecondsToMicros(
                    HighResolutionCounter.Microseconds, (long)(DaliControlGear.FlashPeriodMillis / 2));
            }
        }

        #endregion Private Method
    }
}
