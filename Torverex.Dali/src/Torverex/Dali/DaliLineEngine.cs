/*
 * Runs one DALI line. A dedicated engine thread drains three concurrent queues that other threads
 * fill: instant device commands, device configuration operations and frames received from the bus.
 * It turns commands into transactions for the transmitter and steps a scanning, addressing or
 * property-update task taken from a fixed tree of task items. TaskManageMode picks the entry item
 * of that tree, and each finished task jumps to the item named by its JumpToId unless the mode is
 * Manual. Changes are reported through events and through an observer that receives frames bound
 * for the controller. In wiring matrix mode the loop only echoes frames and passes on device
 * responses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using log4net;
using Torverex.Base.Collections;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Dali.Annotations;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Dali.Engine.Commands;
using Torverex.Dali.Engine.Commands.OsmInput;
using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Dali.Engine.Commands.StdInput;
using DaliCommandFrame = Torverex.Dali.Engine.DaliCommandFrame;
using ActivateCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1Type8Activate;
using DirectArcPowerCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1DirectArcPowerControl;
using DownCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1Down;
using EnableDeviceTypeCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1EnableDeviceType;
using GoToLastActiveLevelCommand = Torverex.Dali.Engine.Commands.StdBallast.Std2GoToLastActiveLevel;
using KnxDaliDelayCommand = Torverex.Dali.Engine.Commands.DelayCommand;
using KnxDaliQueryResetStateCommand = Torverex.Dali.Engine.Commands.OsmInput.OsmQueryStatus;
using KnxDaliResetCommand = Torverex.Dali.Engine.Commands.OsmInput.OsmReset;
using KnxDaliSetDtrCommand = Torverex.Dali.Engine.Commands.OsmInput.OsmDtr0;
using KnxDaliStoreDtrAsShortAddressCommand = Torverex.Dali.Engine.Commands.OsmInput.OsmStoreDtr0AsShortAddress;
using KnxDaliTerminateCommand = Torverex.Dali.Engine.Commands.OsmInput.OsmTerminate;
using MtpDelayCommand = Torverex.Dali.Engine.Commands.DelayCommand;
using MtpQueryResetStateCommand = Torverex.Dali.Engine.Commands.StdInput.InpQueryResetState;
using MtpResetCommand = Torverex.Dali.Engine.Commands.StdInput.InpReset;
using MtpSetDtrCommand = Torverex.Dali.Engine.Commands.StdInput.InpDtr0;
using MtpStoreDtrAsShortAddressCommand = Torverex.Dali.Engine.Commands.StdInput.InpSetShortAddressByDtr0;
using MtpTerminateCommand = Torverex.Dali.Engine.Commands.StdInput.InpTerminate;
using OffCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1Off;
using OnAndStepUpCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1OnAndStepUp;
using QueryResetStateCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1QueryResetState;
using RecallMaxLevelCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1RecallMaxLevel;
using RecallMinLevelCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1RecallMinLevel;
using ResetCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1Reset;
using SelectDimmingCurveCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1Type6SelectDimmingCurve;
using SetDtr0Command = Torverex.Dali.Engine.Commands.StdBallast.Std1Dtr0;
using SetDtr1Command = Torverex.Dali.Engine.Commands.StdBallast.Std1Dtr1;
using SetDtr2Command = Torverex.Dali.Engine.Commands.StdBallast.Std1Dtr2;
using SetTemporaryColorTemperatureCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1Type8SetTemporaryColorTemperatureTc;
using SetTemporaryRgbDimLevelCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1Type8SetTemporaryRgbDimlevel;
using SetTemporaryWafDimLevelCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1Type8SetTemporaryWafDimlevel;
using StepDownAndOffCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1StepDownAndOff;
using StepDownCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1StepDown;
using StepUpCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1StepUp;
using StoreColorTemperatureLimitCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1Type8StoreColorTemperatureTcLimit;
using StoreDtrAsFadeRateCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1SetFadeRateFromDtr0;
using StoreDtrAsFadeTimeCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1SetFadeTimeFromDtr0;
using StoreDtrAsPowerOnLevelCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1SetPowerOnLevelFromDtr0;
using StoreDtrAsShortAddressCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1SetShortAddressFromDtr0;
using StoreDtrAsSystemFailureLevelCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1SetSystemFailureLevelFromDtr0;
using TerminateCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1Terminate;
using UpCommand = Torverex.Dali.Engine.Commands.StdBallast.Std1Up;

namespace Torverex.Dali
{
    /// <summary>
    /// Within this class, only the engine thread started by StartEngineThread runs tasks and
    /// dequeues the three queues. The public methods mostly enqueue work and signal _engineWaiter,
    /// so callers on other threads never touch task state directly.
    /// </summary>
    internal sealed class DaliLineEngine : IDaliLineEngine, INotifyPropertyChanged, IDisposable
    {
        #region Fields

        #region Private

        /// <summary>
        /// Scan mode given to most ScanDevices items in the task tree. Refresh and RefreshRepeat
        /// use ScanningTaskItem.RefreshScanMode instead, and Rescanning sets no scan mode at all,
        /// only the rescan and full-scan flags.
        /// </summary>
        private const string DefaultScanMode = "Default";

        private static readonly ILog Log = LogManager.GetLogger(DaliLogRepositories.Ensure("Log#1"), "DaliLineEngine");
        public static bool MuteLog = false;

        /// <summary>
        /// HighResolutionCounter microsecond stamp read by SendDaliCommandFrameToController. Frames
        /// sent to the observer within 5000 µs of this stamp are delayed.
        /// </summary>
        private long _lastTimePeriodSendTime;
        /// <summary>
        /// The constructor chains this receiver to _transmitter with RegisterNextHandler. Both
        /// loops hand every dequeued bus frame to this receiver first.
        /// </summary>
        internal readonly DaliFrameReceiver _frameReceiver;
        internal readonly DaliTransmitter _transmitter;
        /// <summary>
        /// There is one task object for each EngineTaskType other than Idle. _currentTask selects
        /// which one ExecuteNextTask runs and which one CheckIfCurrentTaskIsFinished polls.
        /// </summary>
        internal readonly ScanningTaskItem _taskScanning;
        internal readonly AdressingTaskItem _taskAdressing;
        internal readonly AdcTaskItem _taskAdc;
        /// <summary>
        /// Signalled by TriggerWaiterEvent so the engine loop wakes early. Each loop iteration
        /// resets it and then waits at most 50 ms, so queued work is picked up at the latest one
        /// timeout later.
        /// </summary>
        private readonly ManualResetEvent _engineWaiter = new ManualResetEvent(false);
        /// <summary>
        /// Holds bus frames addressed to this engine until the engine thread reads them.
        /// EnqueueReceivedDaliCommandFrame fills it and logs how many old frames the queue dropped.
        /// </summary>
        private readonly LimitedConcurrentQueue<IDaliCommandFrame> _limitedConcurrentQueue;
        /// <summary>
        /// Filled by the configuration methods below, which do not signal the waiter. Their
        /// operations therefore run on the next loop wake-up, within about 50 ms, in enqueue order.
        /// </summary>
        private readonly LimitedConcurrentQueue<DeviceConfigOperation> _limitedConcurrentQueueDeviceConfigOperation;
        /// <summary>
        /// Filled by ExecuteDeviceInstantCommand, which signals the waiter.
        /// HandleDeviceInstantCommands drains it fully at the start of every engine loop iteration.
        /// </summary>
        private readonly LimitedConcurrentQueue<DaliInstantDeviceCommand> _limitedConcurrentQueueDeviceInstantCommand;
        private readonly DaliManager _manager;
        /// <summary>
        /// Root of the task tree built by CreateTaskItemTree. NextTask and JumpToNextTaskItem look
        /// up every item from here by id.
        /// </summary>
        private readonly TaskItem _rootTaskItem;
        private readonly bool _wiringMatrixMode;
        private bool _disposed;
        private Thread _engineThread;
        /// <summary>
        /// Volatile because the thread calling StopEngineThread or DisposeRapidlyAsync writes it,
        /// while the engine thread reads it at several points in each iteration.
        /// </summary>
        private volatile bool _engineThreadEndRequest;
        /// <summary>
        /// _currentTask is the task being stepped. _nextTask is started by ExecuteNextTask as soon
        /// as _currentTask is Idle. IsIdle requires both fields to be Idle.
        /// </summary>
        private EngineTaskType _currentTask;
        private EngineTaskType _nextTask;
        private EngineTaskItemBase.TaskParameters _nextTaskStartParams;
        private int _nextTransactionId;
        private long _nextUpdateConnectionCountdownsMs;
        /// <summary>
        /// Stores the last mode set through TaskManageMode, except StartSendContinuously, which is
        /// never stored. NextTask receives this value when a new mode has to take effect.
        /// </summary>
        private volatile TaskManageType _originalTaskManageMode;
        /// <summary>
        /// False right after TaskManageMode is assigned, so the next finished task restarts at the
        /// entry item for the mode. NextTask sets it back to true, and from then on finished tasks
        /// move through the tree with JumpToNextTaskItem.
        /// </summary>
        private bool _skipNextTaskManagTypeAssignment;
        /// <summary>
        /// _sendContinuouslyState turns broadcast blinking in SendContinuouslyIfItIsTime on or off.
        /// _sendContinuouslyTime1 is the on/off phase sent last, and _sendContinuouslyTimeMs holds
        /// the HighResolutionCounter microsecond time of the next toggle.
        /// </summary>
        private bool _sendContinuouslyState;
        private bool _sendContinuouslyTime1;
        private long _sendContinuouslyTimeMs;
        private bool _unaddressedDevicesPresent;
        private DaliLineInputType _lineInputType;
        private bool _invalidDevicesExist;
        private DaliLineEngineEventArgs.DaliLineEngineEventType _lastLineEngineEventType;
        /// <summary>
        /// The task item the automatic sequence is at. NextTask sets it to the entry item of a
        /// mode, or to null for Manual. JumpToNextTaskItem moves it along each item's JumpToId.
        /// </summary>
        private TaskItem _currentTaskItem;
        private Guid _id;
        private byte _lineNo;
        private string _displayName;
        private readonly AllDevices _devices;
        private readonly LineConfigEx _configExtension;
        #endregion

        #region Properties

        public DaliLineEngineEventArgs.DaliLineEngineEventType LastLineEngineEventType
        {
            get => _lastLineEngineEventType;
            private set => _lastLineEngineEventType = value;
        }

        /// <summary>
        /// The getter returns the stored mode. When the setter runs while a task is active, the new
        /// mode takes effect only after that task finishes, and only if no task was queued with
        /// SwitchToTask.
        /// </summary>
        public TaskManageType TaskManageMode
        {
            get => _originalTaskManageMode;
            set
            {
                // StartSendContinuously is not stored as a mode. It only turns on the
                // send-continuously flag of the scanning and addressing tasks, so the stored mode
                // stays the same and NextTask later receives the previous mode.
                if (value == TaskManageType.StartSendContinuously)
                {
                    SetTasksSendContinuouslyState(true);
                }
                else
                {
                    _originalTaskManageMode = value;
                }

                // With this flag cleared, the next completion in ExecuteNextTask calls NextTask
                // with the stored mode instead of walking on from CurrentTaskItem. This is how
                // assigning a mode restarts the sequence at that mode's entry item.
                _skipNextTaskManagTypeAssignment = false;
            }
        }

        /// <summary>
        /// Current task item of Engine.
        /// </summary>
        public TaskItem CurrentTaskItem
        {
            get => _currentTaskItem;
            private set => _currentTaskItem = value;
        }

        /// <summary>
        /// An internal id of this line engine.
        /// </summary>
        public Guid Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Hardware line number. Not connected line No. is 255
        /// </summary>
        public byte LineNo
        {
            get => _lineNo;
            internal set => _lineNo = value;
        }

        /// <summary>
        /// Arbitrary name for DaliLineEngine.
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            set => _displayName = value;
        }

        /// <summary>
        /// True if this line engine is connected. LineNo parameter is less than 255.
        /// </summary>
        public bool IsConnected => LineNo < 255;

        /// <summary>
        /// True when this engine runs in wiring matrix mode (its devices answer the frames).
        /// </summary>
        internal bool IsWiringMatrixMode => _wiringMatrixMode;

        /// <summary>
        /// All devices managed by DaliLineEngine.
        /// </summary>
        public AllDevices Devices => _devices;

        public LineConfigEx Configs => _configExtension;

        public DaliThreadState ThreadState { get; private set; }

        /// <summary>
        /// UnaddressedDevicesPresentChanged is raised only when the value actually changes, and it
        /// carries the new value. Setting the same value again raises nothing.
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

        public DaliLineInputType LineInputType
        {
            get => _lineInputType;
            set
            {
                if (_lineInputType == value) return;

                _lineInputType = value;
                // A real change of input type switches the mode to
                // RemoveAllInputsAfterInputTypeChange. After the running task, NextTask then
                // starts at the Refresh item and calls UpdateDevices4MainThread(true).
                TaskManageMode = TaskManageType.RemoveAllInputsAfterInputTypeChange;
            }
        }

        /// <summary>
        /// NotifyPropertyChanged fires only on a real change. The constructor assigns false while
        /// the field already holds false, so no PropertyChanged event is raised during
        /// construction.
        /// </summary>
        public bool HasInvalidInputDevices
        {
            get => _invalidDevicesExist;
            set
            {
                if (_invalidDevicesExist == value) return;

                _invalidDevicesExist = value;
                NotifyPropertyChanged(nameof(HasInvalidInputDevices));
            }
        }

        /// <summary>
        /// Returns the current value and then increments it, so ids count 1, 2, 3 onward from the
        /// constructor's start value. Once the field reaches int.MaxValue, the field is reset to 1
        /// and 1 is returned, so int.MaxValue is never handed out.
        /// </summary>
        internal int NextSequenceTransactionId
        {
            get
            {
                if (_nextTransactionId < int.MaxValue)
                {
                    return _nextTransactionId++;
                }

                _nextTransactionId = 1;
                return _nextTransactionId;
            }
        }

        /// <summary>
        /// Only one observer is kept. RegisterObserver and the explicit interface property both
        /// replace it, and Dispose clears it, after which SendDaliCommandFrameToController sends
        /// nothing.
        /// </summary>
        private IDaliLineEngineObserver Observer { get; set; }

        IDaliLineEngineObserver IDaliLineEngine.Observer
        {
            get => Observer;
            set => Observer = value;
        }
        #endregion

        #endregion


        #region Constructors and Destructors

        /// <summary>
        /// Constructor for DaliLineEngine.
        /// </summary>
        /// <param name="manager">Dali manager</param>
        /// <param name="id"></param>
        /// <param name="wiringMatrixMode">
        /// if true: The DaliLineEngine is used to generate the wiring matrix.
        /// </param>
        public DaliLineEngine(DaliManager manager, Guid id, bool wiringMatrixMode = false)
        {
            // A null manager throws before any other field is set. AssignDeviceConfig relies on
            // _manager being present for its group lookup.
            _manager = manager ?? throw new ArgumentNullException(nameof(manager));
            _wiringMatrixMode = wiringMatrixMode;
            ThreadState = DaliThreadState.BeforeExecute;
            _devices = new AllDevices(this);
            _configExtension = new LineConfigEx(this);
            Id = id;
            _skipNextTaskManagTypeAssignment = true;
            // Three separate queues keep bus frames, configuration operations and instant commands
            // apart. This lets the engine loop service them in a fixed order and cap how many
            // frames it reads per iteration.
            _limitedConcurrentQueue = new LimitedConcurrentQueue<IDaliCommandFrame>(200, true);
            _limitedConcurrentQueueDeviceConfigOperation = new LimitedConcurrentQueue<DeviceConfigOperation>(1000, true);
            _limitedConcurrentQueueDeviceInstantCommand = new LimitedConcurrentQueue<DaliInstantDeviceCommand>(100, true);
            _currentTask = EngineTaskType.Idle;
            _nextTask = EngineTaskType.Idle;
            _nextTransactionId = 1;
            _nextUpdateConnectionCountdownsMs = 0;
            _unaddressedDevicesPresent = false;
            HasInvalidInputDevices = false;
            // This assignment clears the skip flag set earlier in the constructor. Because the
            // mode is Manual, ExecuteNextTask never picks a next task on its own, so a new engine
            // stays idle until a mode is set or SwitchToTask is called.
            TaskManageMode = TaskManageType.Manual;
            _frameReceiver = new DaliFrameReceiver(this, Devices, "Scanning");
            _transmitter = new DaliTransmitter(this);
            _taskScanning = new ScanningTaskItem(this);
            _taskAdressing = new AdressingTaskItem(this);
            _taskAdc = new AdcTaskItem(this);
            // The tree must exist before CurrentTaskItem points at its root. NextTask and
            // JumpToNextTaskItem read _rootTaskItem without checking it for null.
            CreateTaskItemTree(out _rootTaskItem);
            CurrentTaskItem = _rootTaskItem;
            LastLineEngineEventType = DaliLineEngineEventArgs.DaliLineEngineEventType.Ready;
            // LineNo starts at 255, so IsConnected is false until Connect is given a smaller
            // number. The engine loop steps tasks only while the engine is connected.
            LineNo = 255;
            _lineInputType = DaliLineInputType.Inactive;
            // Chaining is done last, after both the receiver and the transmitter have been
            // constructed.
            _frameReceiver.RegisterNextHandler(_transmitter);
        }
        #endregion


        #region Public methods

        #region Default

        /// <summary>
        /// _disposed is set first, so a second call returns at once. From then on
        /// ExecuteDeviceInstantCommand, EnqueueReceivedDaliCommandFrame and
        /// SendDaliCommandFrameToController ignore all input.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Check to see if Dispose has already been called.
            if (_disposed) return;

            _disposed = true;

            // Listeners receive Disconnected with progress 0, 0, 100 before the observer is
            // cleared and the owned parts are disposed.
            SetLastLineEngineEventArgsType(DaliLineEngineEventArgs.DaliLineEngineEventType.Disconnected,
                new DaliLineEngineEventArgs.DaliLineProgress(0, 0, 100));

            StopEngineThread();
            _engineWaiter.Dispose();
            _frameReceiver.Clear();
            Observer = null;
            _transmitter.Dispose();
            _taskScanning.Dispose();
            _taskAdressing.Dispose();
            _taskAdc.Dispose();
            Configs.Dispose();
            Devices.Dispose();
        }
        #endregion


        #region Event handling

        /// <summary>
        /// Event occurs when DaliLineEngine has a change in its operation.
        /// </summary>
        public event EventHandler<DaliLineEngineEventArgs> LineEngineChanged;

        /// <summary>
        /// Event occurs when a devices' member is changed.
        /// </summary>
        public event EventHandler<DaliDevicesEventArgs> DevicesChanged;

        /// <summary>
        /// Event occurs when a devices' member in ConfigList is changed.
        /// </summary>
        public event EventHandler<DaliDevicesEventArgs> ConfigsChanged;

        public event EventHandler<DaliDevicePropertyEventArgs> DevicePropertyChanged;

        public event EventHandler<DaliInputSignalEventArgs> DeviceInputSignal;

        public event EventHandler<bool> UnaddressedDevicesPresentChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region Other public methods

        /// <summary>
        /// Trigger internal waiter event.
        /// </summary>
        public void TriggerWaiterEvent()
        {
            // Only wakes the engine loop early. Work is still done only for what is already in the
            // queues when the loop runs.
            _engineWaiter.Set();
        }

        /// <summary>
        /// Requests a quick termination of the engine thread.
        /// </summary>
        public void DisposeRapidlyAsync()
        {
            // Does not wait for the thread. The loop notices the flag after the waiter wakes it,
            // leaves at its next check, and EngineThreadEntry then resets the task fields to Idle.
            _engineThreadEndRequest = true;
            _engineWaiter.Set();
        }

        /// <summary>
        /// Run for the case that this object is connected with particular line (i.e. line No is 1.
        /// N).
        /// </summary>
        public void Connect(byte lineNo)
        {
            // Calling Connect again with the same number does nothing. Connect(255) stores the
            // disconnected value without raising Connected, but it still queues the
            // refresh-marking command.
            if (LineNo == lineNo)
            {
                return;
            }

            LineNo = lineNo;
            if (IsConnected)
            {
                SetLastLineEngineEventArgsType(DaliLineEngineEventArgs.DaliLineEngineEventType.Connected, null);
            }

            // This broadcast command carries no value. HandleDeviceInstantCommands only reads its
            // type and calls SetLastScanTimesInFuture. Like every instant command, it is dropped
            // while a scan or addressing task is running.
            ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(DaliProtocolType.None, DaliAddressType.Broadcast, 255, DaliInstantDeviceCommand.InstantCommandType.BaseMarkAllDeviceForRefreshState, 0u, 0));
        }

        /// <summary>
        /// Run for the case that this object is disconnected with any line (i.e. line No=255).
        /// </summary>
        public void Disconnect()
        {
            // Returns early when the engine is already disconnected, so the offline marking and
            // the task restart happen once per disconnection.
            if (LineNo == 255)
            {
                return;
            }

            LineNo = 255;
            SetLastLineEngineEventArgsType(DaliLineEngineEventArgs.DaliLineEngineEventType.Disconnected, null);
            ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(DaliProtocolType.None, DaliAddressType.Broadcast, 255, DaliInstantDeviceCommand.InstantCommandType.BaseSetAllDevicesStateOffline, 0u, 0));
            // Any queued task is discarded and the mode is forced to ContinuousLoop, so
            // StartupScanning becomes the next task. ExecuteNextTask runs only while connected, so
            // that scan waits until Connect is called again.
            _nextTask = EngineTaskType.Idle;
            TaskManageMode = TaskManageType.ContinuousLoop;
            NextTask(TaskManageMode);
        }

        /// <summary>
        /// Called by the device in case of a data consisting of DaliCommandFrames is received.
        /// </summary>
        public void OnDaliCommandFrameReceived(object sender, ValueEventArgs<IDaliCommandFrame> e)
        {
            // A null event argument is ignored. The frame itself goes through the direction,
            // disposal and line checks in EnqueueReceivedDaliCommandFrame.
            if (e == null) return;

            EnqueueReceivedDaliCommandFrame(e.Value);
        }

        /// <summary>
        /// Called when the devices of the line have to be scanned again.
        /// </summary>
        public void OnNeedDeviceRescan(object sender, EventArgs eventArgs)
        {
            // Drops any queued task and selects the entry item of the current mode again. In
            // Manual mode this sets CurrentTaskItem to null and queues nothing.
            _nextTask = EngineTaskType.Idle;
            NextTask(TaskManageMode);
        }

        public void RegisterObserver(IDaliLineEngineObserver observer)
        {
            Observer = observer;
        }

        /// <summary>
        /// Stops and joins any earlier thread before the end flag is cleared. Otherwise the old
        /// loop could see the cleared flag and keep running alongside the new one.
        /// </summary>
        public void StartEngineThread()
        {
            Log.Debug($"DaliLineEngine.StartEngineThread: {DisplayName}, Id={Id}");

            try
            {
                // StopEngineThread sets _engineThread to null, so the old thread is captured first
                // to be able to join it. It is not joined when the caller is that same thread,
                // because a thread joining itself would block forever.
                var previousThread = _engineThread;
                StopEngineThread();
                if (previousThread != null && previousThread != Thread.CurrentThread)
                    previousThread.Join();
                _engineThreadEndRequest = false;

                _engineThread = new Thread(EngineThreadEntry)
                                    {
                                        Name = "Torverex.Dali.DaliLineEngine"
                                    };
                _engineThread.Start();
            }
            catch (Exception ex)
            {
                Log.Error($"DaliLineEngine.StartEngineThread: failed to start engine thread: {DisplayName}, Id={Id}, : {ex.Message}");
            }
        }

        /// <summary>
        /// Returns at once after disposal. Otherwise it signals the loop to end, waits briefly, and
        /// always resets the waiter and forgets the thread in the finally block, even when an
        /// exception occurred.
        /// </summary>
        public void StopEngineThread()
        {
            if (_disposed) return;

            try
            {
                if (_engineThread != null)
                {
                    Log.Debug($"DaliLineEngine.StopEngineThread: {DisplayName}, Id={Id}");
                    DisposeRapidlyAsync();
                    _engineThreadEndRequest = true;
                    // Waits at most 50 ms. A loop busy with a long step may still be running after
                    // this returns, which is why StartEngineThread joins the captured thread again
                    // without a timeout.
                    _engineThread.Join(50);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"DaliLineEngine.StopEngineThread: failed to stop engine thread: {DisplayName}, Id={Id}, : {ex.Message}"); ;
                // If stopping failed, the thread is interrupted so that a blocking wait inside it
                // ends.
                _engineThread?.Interrupt();
            }
            finally
            {
                _engineWaiter.Reset();
                _engineThread = null;
            }
        }

        /// <summary>
        /// True only when nothing runs and nothing is queued. A task chosen by NextTask or
        /// SwitchToTask but not yet started counts as work.
        /// </summary>
        public bool IsIdle()
        {
            return _currentTask == EngineTaskType.Idle && _nextTask == EngineTaskType.Idle;
        }

        public bool IsTransmitterBusy()
        {
            return _transmitter.IsBusy;
        }

        /// <summary>
        /// Replaces any queued next task. ExecuteNextTask starts it only once the current task has
        /// finished. CurrentTaskItem is not changed, so when this task finishes JumpToNextTaskItem
        /// continues from the old item, unless a mode was set in between.
        /// </summary>
        public void SwitchToTask(EngineTaskType taskType, Dictionary<string, object> startParams)
        {
            _nextTask = taskType;
            _nextTaskStartParams = new EngineTaskItemBase.TaskParameters(startParams);
        }

        public void SetSingleDeviceIdentifying(DaliProtocolType protocolType, byte shortAddress, bool isIdentifying)
        {
            // Identification is cleared on every device first, so at most one device is left
            // identifying through this method. A false request therefore just turns identification
            // off everywhere.
            foreach (var d in Devices.DeviceList)
            {
                d.IsDeviceIdentificationEnabled = false;
            }
            
            if (!isIdentifying) return;

            var device = Devices.GetDeviceFromList(protocolType, shortAddress);

            // An unknown protocol and address pair leaves every device cleared without raising an
            // error.
            if (device != null)
                device.IsDeviceIdentificationEnabled = true;
        }
        
        public void SetBroadcastIdentifying(DaliProtocolType daliProtocolType, bool enable)
        {
            // Repeating the current state does nothing. The state is a single flag shared by all
            // protocol types, so enabling it for one protocol and then again for another returns
            // early the second time.
            if (_sendContinuouslyState == enable) return;

            // For every protocol type, this flag also drives the periodic broadcast on/off in
            // SendContinuouslyIfItIsTime while it is true.
            _sendContinuouslyState = enable;

            foreach (var d in Devices.DeviceList)
            {
                d.IsDeviceIdentificationEnabled = false;
            }

            // Setting the time to zero makes SendContinuouslyIfItIsTime toggle the broadcast light
            // on the very next loop iteration instead of waiting for a blink period.
            _sendContinuouslyTimeMs = 0;

            switch (daliProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    SetBroadcastLight(enable);
                    break;
                case DaliProtocolType.SyrovioInput:
                    StartBroadcastIdentificationKnxDali();
                    break;
                case DaliProtocolType.DaliInput:
                    StartBroadcastIdentificationMtp();
                    break;
                // Any other protocol value gets both the broadcast light and the broadcast
                // identify start.
                default:
                    SetBroadcastLight(enable);
                    StartBroadcastIdentificationKnxDali();
                    break;
            }
        }

        /// <summary>
        /// Execute particular instant device command.
        /// </summary>
        public void ExecuteDeviceInstantCommand(DaliInstantDeviceCommand command)
        {
            // Commands arriving while a scan or addressing task runs, or after disposal, are
            // dropped rather than held. The caller gets no sign that this happened.
            if (_currentTask == EngineTaskType.AddressDevices || _currentTask == EngineTaskType.ScanDevices || _disposed)
                return;
            _limitedConcurrentQueueDeviceInstantCommand.Enqueue(command);
            TriggerWaiterEvent();
        }

        /// <summary>
        /// The operation is addressed by device id, with 0xFF as short address and instance.
        /// ExecuteDeviceConfigOperation then finds the configuration through
        /// GetDeviceConfigFromList using the DaliStandard protocol.
        /// </summary>
        public void UpdateMemberInGroupsDeviceConfig(Guid deviceId, uint memberInGroups)
        {
            List<DaliKeyValuePair> parameters = new List<DaliKeyValuePair>()
                                                    {
                                                        new DaliKeyValuePair(DaliDevicePropertyIds.PropIdMemberOfGroups, memberInGroups)
                                                    };
            _limitedConcurrentQueueDeviceConfigOperation.Enqueue(new DeviceConfigOperation(DeviceConfigOperation.ActionType.UpdateDeviceConfigProperties,
                                                                                           DaliProtocolType.DaliStandard, 0xFF, 0xFF, deviceId, DaliDeviceType.Undefined,
                                                                                           null, parameters));
        }

        /// <summary>
        /// Assign device configuration (dev type, gears, groups, obj name, obj location).
        /// </summary>
        public void AssignDeviceConfig(DaliProtocolType protocolType, byte shortAddress, byte instanceNo, Guid deviceId,
            DaliDeviceType deviceType,
            Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> inputInstances,
            List<DaliKeyValuePair> configParams)
        {
            // configParams must not be null. It is searched and may be extended here, and the
            // handler passes it on to the configuration.
            if (configParams == null) throw new ArgumentNullException(nameof(configParams));

            // When the manager holds a group membership for this device id, that value replaces or
            // is added to the MemberOfGroups entry. The caller's list is changed in place.
            if (_manager.GetVirtualDeviceMemberInGroupsConfig(deviceId, out uint memberInGroups))
            {
                DaliKeyValuePair tempKeyValuePair = configParams.Find(item => item.Key == DaliDevicePropertyIds.PropIdMemberOfGroups);
                if (tempKeyValuePair != null)
                {
                    tempKeyValuePair.Value = memberInGroups;
                }
                else
                {
                    configParams.Add(new DaliKeyValuePair(DaliDevicePropertyIds.PropIdMemberOfGroups, memberInGroups));
                }
            }

            // An InstanceNo of 0xFF marks the device itself. Only then does the handler copy
            // DeviceId onto the live device and, for DaliInput, onto the new configuration.
            _limitedConcurrentQueueDeviceConfigOperation.Enqueue(new DeviceConfigOperation(DeviceConfigOperation.ActionType.AssignDeviceConfig,
                                                                                           protocolType, shortAddress, instanceNo, deviceId, deviceType, inputInstances, configParams));
        }

        /// <summary>
        /// Remove device configuration.
        /// </summary>
        public void RemoveDeviceConfig(DaliProtocolType protocolType, byte shortAddress, byte instanceNo)
        {
            // The configuration is matched by protocol, short address and instance, and it is
            // removed on the engine thread when the queue is drained.
            _limitedConcurrentQueueDeviceConfigOperation.Enqueue(new DeviceConfigOperation(DeviceConfigOperation.ActionType.RemoveDeviceConfig,
                                                                                           protocolType, shortAddress, instanceNo, Guid.Empty,
                                                                                           DaliDeviceType.Undefined, null, null));
        }

        /// <summary>
        /// Clear device configurations.
        /// </summary>
        public void ClearDeviceConfigs(DaliProtocolType protocolType)
        {
            // 0xFF for short address and instance and an empty Guid mark fields that do not apply
            // to this action.
            _limitedConcurrentQueueDeviceConfigOperation.Enqueue(new DeviceConfigOperation(DeviceConfigOperation.ActionType.ClearDeviceConfigs,
                                                                                           protocolType, 0xFF, 0xFF, Guid.Empty,
                                                                                           DaliDeviceType.Undefined, null, null));
        }

        /// <summary>
        /// Clear short address of a real device.
        /// </summary>
        public void DeleteRealDeviceShortAddress(DaliProtocolType protocolType, byte shortAddress)
        {
            // The handler turns identification off for the device and then writes 0xFF through the
            // data transfer register of the matching protocol into the device's short address.
            _limitedConcurrentQueueDeviceConfigOperation.Enqueue(new DeviceConfigOperation(DeviceConfigOperation.ActionType.DeleteRealDeviceShortAddress,
                                                                                           protocolType, shortAddress, 0xFF, Guid.Empty,
                                                                                           DaliDeviceType.Undefined, null, null));
        }

        /// <summary>
        /// Run Dali reset for particular device (real).
        /// </summary>
        public void ResetRealDevice(DaliProtocolType protocolType, byte shortAddress)
        {
            // The reset runs only if the device is present in the device list when the operation
            // is processed, not when it is queued.
            _limitedConcurrentQueueDeviceConfigOperation.Enqueue(new DeviceConfigOperation(DeviceConfigOperation.ActionType.ResetRealDevice,
                                                                                           protocolType, shortAddress, 0xFF, Guid.Empty,
                                                                                           DaliDeviceType.Undefined, null, null));
        }

        /// <summary>
        /// Remove a real device.
        /// </summary>
        public void RemoveRealDevice(DaliProtocolType protocolType, byte shortAddress)
        {
            // All configurations for this protocol and short address are removed and
            // identification is switched off. No frame is sent to the device.
            _limitedConcurrentQueueDeviceConfigOperation.Enqueue(new DeviceConfigOperation(DeviceConfigOperation.ActionType.RemoveRealDevice,
                                                                                           protocolType, shortAddress, 0xFF, Guid.Empty,
                                                                                           DaliDeviceType.Undefined, null, null));
        }

        /// <summary>
        /// Assign a new short address to a real device.
        /// </summary>
        public void ModifyRealDeviceShortAddress(DaliProtocolType protocolType, byte oldShortAddress, byte newShortAddress)
        {
            // The new address travels as a boxed byte under the key NewShortAddress. The handler
            // uses it only when the value is still a byte and is below 0xFF.
            List<DaliKeyValuePair> parameters = new List<DaliKeyValuePair>() { new DaliKeyValuePair("NewShortAddress", newShortAddress) };
            _limitedConcurrentQueueDeviceConfigOperation.Enqueue(new DeviceConfigOperation(DeviceConfigOperation.ActionType.ModifyRealDeviceShortAddress,
                                                                                           protocolType, oldShortAddress, 0xFF, Guid.Empty,
                                                                                           DaliDeviceType.Undefined, null, parameters));
        }

        /// <summary>
        /// Run additional scanning for a certain real device.
        /// </summary>
        public void RescanRealDevice(DaliProtocolType protocolType, byte shortAddress)
        {
            // The handler only marks the listed device with IsScanPending. An address with no
            // device is ignored.
            List<DaliKeyValuePair> parameters = new List<DaliKeyValuePair>() { new DaliKeyValuePair("ScanAdr", shortAddress) };
            _limitedConcurrentQueueDeviceConfigOperation.Enqueue(new DeviceConfigOperation(DeviceConfigOperation.ActionType.RescanRealDevice,
                                                                                           protocolType, shortAddress, 0xFF, Guid.Empty,
                                                                                           DaliDeviceType.Undefined, null, parameters));
        }

        /// <summary>
        /// Enqueue received data DaliCommandFrame to queue
        /// </summary>
        /// <param name="daliCommandFrame"></param>
        public void EnqueueReceivedDaliCommandFrame(IDaliCommandFrame daliCommandFrame)
        {
            // Only frames flagged ToEngine are accepted. After disposal every frame is dropped.
            if (daliCommandFrame == null || 
                daliCommandFrame.Direction != SignalDirection.ToEngine || 
                _disposed) return;

            // Frames stamped for a different line are dropped. While disconnected, LineNo is 255,
            // so only frames stamped 255 get through.
            if (daliCommandFrame.LineNo != LineNo) return;

            // Returns how many older frames the queue removed to make room. A nonzero count is
            // logged so that lost bus traffic can be seen.
            int numberOfLimitationRemovedObjects = _limitedConcurrentQueue.EnqueueAndCountLimitationRemovedObjects(daliCommandFrame);
            if (numberOfLimitationRemovedObjects > 0)
            {
                Log.Debug($"DaliLineEngine.EnqueueReceivedDaliCommandFrame(LineId: {Id.ToString()}): the oldest {DisplayName} frame is removed from queue. Number: {numberOfLimitationRemovedObjects}");
            }

            TriggerWaiterEvent();
        }

        /// <summary>
        /// Pass a transmitted DaliCommandFrame to the controller.
        /// </summary>
        /// <param name="daliCommandFrame"></param>
        public void SendDaliCommandFrameToController(IDaliCommandFrame daliCommandFrame)
        {
            // Without an observer there is nobody to receive the frame, so it is discarded before
            // any stamping or delay.
            if (daliCommandFrame == null || Observer == null) return;

            if (daliCommandFrame.Direction != SignalDirection.ToController || _disposed) return;

            // The outgoing frame is stamped with this engine's line number, which overwrites any
            // value it carried.
            daliCommandFrame.LineNo = LineNo;

            // Spacing for the controller. If the stamp is 1,000,000 µs and now is 1,003,000 µs,
            // then 1,005,000 is later than now, so the call waits up to 5 ms (less if the waiter
            // is set) and takes a new stamp.
            if (_lastTimePeriodSendTime + 5000 > HighResolutionCounter.Microseconds)
            {
                _engineWaiter.WaitOne(5);
                _lastTimePeriodSendTime = HighResolutionCounter.Microseconds;
            }

            Observer?.OnSendDaliFrameToController(Id, daliCommandFrame);
        }
        #endregion

        #endregion


        #region Engine thread

        /// <summary>
        /// Loop of the engine thread in wiring matrix mode.
        /// </summary>
        protected void RunWiringMatrixLoop()
        {
            // Wiring matrix mode uses no task tree. Each received frame is echoed to the
            // controller, handed to the simulated devices, and any response they produce is
            // forwarded.
            while (!_engineThreadEndRequest)
            {
                try
                {
                    if (_engineThreadEndRequest) break;

                    // The waiter is reset before waiting, so the loop sleeps until a new signal or
                    // 50 ms pass. Frames queued earlier are still read because the queue is
                    // drained after every wake-up.
                    _engineWaiter.Reset();
                    _engineWaiter.WaitOne(50);

                    if (_engineThreadEndRequest) continue;
                    while (_limitedConcurrentQueue.TryDequeue(out var sourceDcf))
                    {
                        // A copy of the frame with a fresh time, Echo reflection and direction
                        // ToController. The copy is made because the source frame is still passed
                        // to the receiver afterwards.
                        var dcf = new DaliCommandFrame(sourceDcf.Data[0], sourceDcf.Data[1], sourceDcf.Data[2],
                            sourceDcf.BitCount,
                            DateTime.Now.Ticks, sourceDcf.SendTwice, sourceDcf.CommandPriority,
                            BusReflectionState.Echo, DaliCommandFrame.GetTickCount(),
                            sourceDcf.LineNo, SignalDirection.ToController);

                        SendDaliCommandFrameToController(dcf);
                        // The true argument is passed only in this loop. The normal loop passes
                        // false for the same call.
                        _frameReceiver.ProcessReceivedFrame(sourceDcf, true);

                        if (Devices.SendResponseFrame != null)
                        {
                            // A response marked as a collision keeps that state. Every other
                            // response is reported as seen on the bus.
                            if (Devices.SendResponseFrame.ReflectionState != BusReflectionState.Collision)
                                Devices.SendResponseFrame.ReflectionState = BusReflectionState.Bus;
                            Devices.SendResponseFrame.Direction = SignalDirection.ToController;
                            Devices.SendResponseFrame.LineNo = LineNo;
                            SendDaliCommandFrameToController(Devices.SendResponseFrame);
                            // The response is cleared after sending so it is forwarded once, and
                            // the next frame starts without a stale answer.
                            Devices.SendResponseFrame = null;
                        }

                        Devices.Run();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Loop of the engine thread in normal mode.
        /// </summary>
        protected void RunEngineLoop()
        {
            // Each iteration runs in this order: instant commands, broadcast blinking,
            // configuration operations, periodic device update, then received frames with task
            // steps. Exceptions are logged and the loop keeps running.
            while (!_engineThreadEndRequest)
            {
                try
                {
                    if (_engineThreadEndRequest) break;

                    _engineWaiter.Reset();
                    _engineWaiter.WaitOne(50);

                    if (_engineThreadEndRequest) continue;

                    // Instant commands go first so that user actions are not held up behind frame
                    // handling or configuration work.
                    HandleDeviceInstantCommands();

                    if (_engineThreadEndRequest) break;

                    // Blinking, configuration operations and the device update run on every
                    // iteration, including while disconnected. Only task steps depend on
                    // IsConnected.
                    SendContinuouslyIfItIsTime();
                    HandleDeviceConfigCommands();
                    UpdateDeviceInformationIfStarted();

                    if (_engineThreadEndRequest) continue;

                    int counter = 0;
                    // No more than 30 frames are handled per iteration, so the instant and
                    // configuration queues are serviced again even under heavy bus traffic.
                    while (counter < 30 && _limitedConcurrentQueue.TryDequeue(out var commandFrame))
                    {
                        _frameReceiver.ProcessReceivedFrame(commandFrame, false);

                        if (_engineThreadEndRequest) break;

                        // After each frame, the transmitter counters are updated and the current
                        // task gets one step, so a task can react to every reply as it arrives.
                        if (IsConnected)
                        {
                            _transmitter.UpdateCounters();
                            ExecuteNextTask();
                        }

                        counter++;
                    }

                    // When frames were handled, the task was already stepped for each one.
                    // Otherwise, when connected, it gets one step here, so tasks also progress on
                    // timeouts with a quiet bus.
                    if (counter != 0 || _engineThreadEndRequest || !IsConnected) continue;

                    _transmitter.UpdateCounters();
                    ExecuteNextTask();
                }
                catch (Exception ex)
                {
                    // Catching here keeps the thread alive. A throwing handler or task step costs
                    // only the rest of that iteration.
                    Log.Error($"DaliLineEngine.EngineThreadEntry, {DisplayName} (id={Id.ToString()}), Exception: {ex.Message}, stackTrace: {ex.StackTrace}");
                }
            }
        }

        /// <summary>
        /// Entry point of engine thread.
        /// </summary>
        private void EngineThreadEntry()
        {
            // ThreadState shows Executing until the chosen loop ends.
            Log.Info($"DaliLineEngine thread started: Id={Id}");
            ThreadState = DaliThreadState.Executing;

            if (_wiringMatrixMode)
            {
                RunWiringMatrixLoop();
            }
            else
            {
                RunEngineLoop();
            }

            // After the loop ends, the task fields are cleared so that IsIdle reports true and a
            // restarted thread does not resume an old task.
            _currentTask = EngineTaskType.Idle;
            _nextTask = EngineTaskType.Idle;
            _nextTaskStartParams = null;
            ThreadState = DaliThreadState.Stopped;
            Log.Info($"DaliLineEngine thread stopped: {DisplayName}, Id={Id}");
        }
        #endregion


        [NotifyPropertyChangedInvocator]
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With CallerMemberName, a call from a property setter without an argument reports
            // that property's name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Internal methods

        /// <summary>
        /// Sends a single-address on or off transaction right away. It does not go through the
        /// instant queue or its scan and addressing gate.
        /// </summary>
        internal void SetDeviceLight(bool on, byte shortAddress)
        {
            if (on)
            {
                _transmitter.SendTransaction(new LightOnTransaction(null, NextSequenceTransactionId, DaliAddressType.Single, shortAddress));
                return;
            }

            _transmitter.SendTransaction(new LightOffTransaction(null, NextSequenceTransactionId, DaliAddressType.Single, shortAddress));
        }

        /// <summary>
        /// Direct single-address identify start and stop, bypassing the instant command queue.
        /// </summary>
        internal void StartDeviceIdentification(byte shortAddress)
        {
            _transmitter.SendTransaction(new IdentifyStartTransaction(null, NextSequenceTransactionId, DaliAddressType.Single, shortAddress));
        }

        internal void StopDeviceIdentification(byte shortAddress)
        {
            _transmitter.SendTransaction(new IdentifyStopTransaction(null, NextSequenceTransactionId, DaliAddressType.Single, shortAddress));
        }

        /// <summary>
        /// Unlike the SendTransaction calls elsewhere, this hands the transaction to the
        /// transmitter's queue and wakes the loop so it is processed soon.
        /// </summary>
        internal void EnqueueTransaction(DaliTransaction transaction)
        {
            _transmitter.EnqueueTransaction(transaction);
            TriggerWaiterEvent();
        }

        /// <summary>
        /// The chains built here are: root → StartupScanning → InitialCheck (full property check) →
        /// Monitoring (cyclic check); Rescanning → Monitoring; Scanning and FullScanning →
        /// InitialCheck; PreAddressingScanning → AddressingNewDevices → InitialCheck;
        /// AddressingAllDevices → InitialCheck; Refresh and RefreshRepeat → InitialCheck. Items are
        /// found by id from the root, whatever parent they are added under.
        /// </summary>
        internal void CreateTaskItemTree(out TaskItem root)
        {
            root = new TaskItem(TaskItem.ItemId.Root, TaskItem.ItemId.StartupScanning, EngineTaskType.Idle, null);

            TaskItem startupScanning = root.AddChild(new TaskItem(TaskItem.ItemId.StartupScanning, TaskItem.ItemId.InitialCheck, EngineTaskType.ScanDevices,
                new EngineTaskItemBase.TaskParameters
                    {
                        [ScanningTaskItem.ParamFullScan] = false,
                        [ScanningTaskItem.ParamScanMode] = DefaultScanMode
                    }));
            // UpdateProperties items use AdcTaskItem parameter keys because ExecuteNextTask starts
            // _taskAdc for that task type.
            startupScanning.AddChild(new TaskItem(TaskItem.ItemId.InitialCheck, TaskItem.ItemId.Monitoring, EngineTaskType.UpdateProperties,
                new EngineTaskItemBase.TaskParameters
                    {
                        [AdcTaskItem.ParamCheckMode] = PropertyMapper.CheckMode.Full
                    }));
            startupScanning.AddChild(new MonitoringTaskItem(TaskItem.ItemId.Monitoring, EngineTaskType.UpdateProperties,
                new EngineTaskItemBase.TaskParameters
                    {
                        [AdcTaskItem.ParamCheckMode] = PropertyMapper.CheckMode.Cyclic
                    }, this));
            startupScanning.AddChild(new TaskItem(TaskItem.ItemId.Rescanning, TaskItem.ItemId.Monitoring, EngineTaskType.ScanDevices,
                new EngineTaskItemBase.TaskParameters
                    {
                        [ScanningTaskItem.ParamRescan] = true,
                        [ScanningTaskItem.ParamFullScan] = false
                    }));

            root.AddChild(new TaskItem(TaskItem.ItemId.Scanning, TaskItem.ItemId.InitialCheck, EngineTaskType.ScanDevices,
                new EngineTaskItemBase.TaskParameters
                    {
                        [ScanningTaskItem.ParamScanMode] = DefaultScanMode
                    }));
            root.AddChild(new TaskItem(TaskItem.ItemId.FullScanning, TaskItem.ItemId.InitialCheck, EngineTaskType.ScanDevices,
                new EngineTaskItemBase.TaskParameters
                    {
                        [ScanningTaskItem.ParamFullScan] = true,
                        [ScanningTaskItem.ParamScanMode] = DefaultScanMode
                    }));

            TaskItem preAddressingScanning = root.AddChild(new TaskItem(TaskItem.ItemId.PreAddressingScanning, TaskItem.ItemId.AddressingNewDevices, EngineTaskType.ScanDevices,
                new EngineTaskItemBase.TaskParameters
                    {
                        [ScanningTaskItem.ParamScanMode] = DefaultScanMode
                    }));
            // Undefined address type on the path that starts with a scan. AddressingAllDevices
            // below uses Broadcast and starts without a preceding scan.
            preAddressingScanning.AddChild(new TaskItem(TaskItem.ItemId.AddressingNewDevices, TaskItem.ItemId.InitialCheck, EngineTaskType.AddressDevices,
                new EngineTaskItemBase.TaskParameters
                    {
                        [AdressingTaskItem.ParamAddressType] = DaliAddressType.Undefined
                    }));

            root.AddChild(new TaskItem(TaskItem.ItemId.AddressingAllDevices, TaskItem.ItemId.InitialCheck, EngineTaskType.AddressDevices,
                new EngineTaskItemBase.TaskParameters
                    {
                        [AdressingTaskItem.ParamAddressType] = DaliAddressType.Broadcast
                    }));

            TaskItem refresh = root.AddChild(new TaskItem(TaskItem.ItemId.Refresh, TaskItem.ItemId.InitialCheck, EngineTaskType.ScanDevices,
                new EngineTaskItemBase.TaskParameters
                    {
                        [ScanningTaskItem.ParamScanMode] = ScanningTaskItem.RefreshScanMode
                    }));
            refresh.AddChild(new TaskItem(TaskItem.ItemId.RefreshRepeat, TaskItem.ItemId.InitialCheck, EngineTaskType.ScanDevices,
                new EngineTaskItemBase.TaskParameters
                    {
                        [ScanningTaskItem.ParamScanMode] = ScanningTaskItem.RefreshScanMode
                    }));
        }

        /// <summary>
        /// The listed state-like types are raised only when they differ from the last type raised,
        /// so repeated Scanning or Ready calls produce a single event. Any type not listed raises
        /// the event on every call.
        /// </summary>
        internal void SetLastLineEngineEventArgsType(DaliLineEngineEventArgs.DaliLineEngineEventType type, DaliLineEngineEventArgs.DaliLineProgress lineProgress)
        {
            switch (type)
            {
                case DaliLineEngineEventArgs.DaliLineEngineEventType.Ready:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.Connected:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.Disconnected:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.Scanning:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.Addressing:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.WiringMatrixCheckStatus:
                    if (LastLineEngineEventType == type) return;
                    break;
            }

            LastLineEngineEventType = type;

            DaliLineEngineEventArgs lineEngineEventArgs = new DaliLineEngineEventArgs(type, this, lineProgress);
            LineEngineChanged?.Invoke(this, lineEngineEventArgs);
        }

        internal void TriggerDevicesChangedEvent(DaliDevicesEventArgs eventArgs)
        {
            DevicesChanged?.Invoke(this, eventArgs);
        }

        internal void TriggerDevicePropertyChangedEvent(DaliDevicePropertyEventArgs eventArgs)
        {
            // Changes whose arguments disable external events are dropped here, so internal
            // property updates do not reach subscribers.
            if (!eventArgs.EnableExternalChangeEvent) return;
            
            DevicePropertyChanged?.Invoke(this, eventArgs);
        }
        
        internal void TriggerConfigsChangedEvent(DaliDevicesEventArgs eventArgs)
        {
            ConfigsChanged?.Invoke(this, eventArgs);
        }
        
        internal void TriggerDeviceInputSignalEvent(DaliInputSignalEventArgs eventArgs)
        {
            DeviceInputSignal?.Invoke(this, eventArgs);
        }
        #endregion


        #region Private methods

        /// <summary>
        /// Scanning and addressing share the flag. JumpToNextTaskItem clears it when the sequence
        /// enters Monitoring.
        /// </summary>
        private void SetTasksSendContinuouslyState(bool sendContinuously)
        {
            _taskAdressing.SendContinuoslyState = sendContinuously;
            _taskScanning.SendContinuoslyState = sendContinuously;
        }

        /// <summary>
        /// Idle always counts as finished, which lets ExecuteNextTask start a queued task right
        /// away. A task type with no case leaves the result false.
        /// </summary>
        private bool CheckIfCurrentTaskIsFinished()
        {
            var result = false;
            lock (new object())
            {
                switch (_currentTask)
                {
                    case EngineTaskType.Idle:
                        result = true;
                        break;
                    case EngineTaskType.ScanDevices:
                        result = _taskScanning.IsTaskFinished();
                        break;
                    case EngineTaskType.AddressDevices:
                        result = _taskAdressing.IsTaskFinished();
                        break;
                    case EngineTaskType.UpdateProperties:
                        result = _taskAdc.IsTaskFinished();
                        break;
                }
            }

            return result;
        }

        private void SetAllDevicesOffline()
        {
            // Iterates backwards and rechecks the bound, so entries removed from the list while
            // the loop runs are skipped instead of causing an index error.
            for (var i = _devices.DeviceList.Count - 1; i >= 0; i--)
            {
                if (i >= _devices.DeviceList.Count) continue;

                var device = _devices.DeviceList[i];
                if (device != null)
                    device.OperationCurrentState = DaliDeviceState.Offline;
            }
        }

        private void SetLastScanTimesInFuture()
        {
            if (_wiringMatrixMode) return;

            var currentTime = HighResolutionCounter.Microseconds;
            for (var i = _devices.DeviceList.Count - 1; i >= 0; i--)
            {
                if (i >= _devices.DeviceList.Count) continue;

                var device = _devices.DeviceList[i];
                if (device == null) continue;

                // Offline devices get the current time and all others get now plus 30 s. For
                // example, with now at 1,000,000 µs an online device gets 31,000,000 µs. Wiring
                // matrix mode leaves these times unchanged.
                device.LastScanError = device.OperationCurrentState == DaliDeviceState.Offline ? currentTime : TimeUtils.AddSecondsToMicros(currentTime, 30);
            }
        }

        private void LightToggle(byte shortAddress)
        {
            var currentDevice = _devices.GetDeviceFromList(DaliProtocolType.DaliStandard, shortAddress);
            if (currentDevice == null) return;

            // Changes only the locally stored level, with no bus transaction here. Level 0 becomes
            // MaxLevel, and any other level, such as 120, becomes 0.
            currentDevice.ActualLevel.Value = currentDevice.ActualLevel.Value == 0
                                                  ? currentDevice.MaxLevel.Value
                                                  : (byte)0;
        }

        /// <summary>
        /// Broadcast on or off, used by identification and by the continuous blinking.
        /// </summary>
        private void SetBroadcastLight(bool on)
        {
            if (on)
            {
                _transmitter.SendTransaction(new LightOnTransaction(null, NextSequenceTransactionId, DaliAddressType.Broadcast, 0x00));
                return;
            }

            _transmitter.SendTransaction(new LightOffTransaction(null, NextSequenceTransactionId, DaliAddressType.Broadcast, 0x00));
        }

        private void StartBroadcastIdentificationKnxDali()
        {
            _transmitter.SendTransaction(new IdentifyStartTransaction(null, NextSequenceTransactionId, DaliAddressType.Broadcast, 0x00));
        }

        private void StartBroadcastIdentificationMtp()
        {
        }

        /// <summary>
        /// Commands are added in argument order, and this order is the order on the bus. Called
        /// with no arguments, it returns an empty transaction that the caller fills afterwards.
        /// </summary>
        private DaliTransaction CreateTransaction(params DaliCommand[] commands)
        {
            var transaction = new DaliTransaction(null, NextSequenceTransactionId, null);
            foreach (var command in commands)
            {
                transaction.AddCommand(command);
            }

            return transaction;
        }

        private static DeviceStateUpdate CreateStateUpdate(DaliInstantDeviceCommand command, DeviceStateUpdate.UpdateType updateType)
        {
            // The state update always carries the DaliStandard protocol, together with the
            // command's address type and address.
            return new DeviceStateUpdate(DaliProtocolType.DaliStandard, command.AddressType, command.Address, updateType);
        }

        /// <summary>
        /// Drains the whole queue each call. Most cases build one transaction, and the StateUpdate
        /// attached to it tells the transmitter which device state the command affects. Cases that
        /// only change local state send nothing.
        /// </summary>
        private void HandleDeviceInstantCommands()
        {
            while (_limitedConcurrentQueueDeviceInstantCommand.TryDequeue(out var command))
            {
                DaliTransaction transaction = null;

                switch (command.CommandType)
                {
                    case DaliInstantDeviceCommand.InstantCommandType.BaseSetAllDevicesStateOffline:
                        SetAllDevicesOffline();
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.BaseMarkAllDeviceForRefreshState:
                        SetLastScanTimesInFuture();
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.BaseIdentify:
                        // For single addresses the first value byte decides the state: nonzero
                        // starts identification and 0 stops it. Other address types are ignored.
                        if (command.AddressType == DaliAddressType.Single)
                        {
                            SetSingleDeviceIdentifying(command.ProtocolType, command.Address, command.ValueAsByte0 != 0);
                        }
                        else if (command.AddressType == DaliAddressType.Broadcast)
                        {
                            SetBroadcastIdentifying(command.ProtocolType, command.ValueAsByte0 != 0);
                        }
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.BaseToggleOnOff:
                        if (command.AddressType == DaliAddressType.Single)
                        {
                            LightToggle(command.Address);
                        }
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue:
                        // Level-setting transactions with a StateUpdate, so the stored level,
                        // maximum or minimum follows the command.
                        transaction = new DirectArcPowerTransaction(null, NextSequenceTransactionId, command.AddressType, command.Address, command.ValueAsByte0)
                                          {
                                              StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.ActualLevel)
                                          };
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetMaxLevel:
                        transaction = new SetMaxLevelTransaction(null, NextSequenceTransactionId, command.AddressType, command.Address, command.ValueAsByte0)
                                          {
                                              StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.MaxLevel)
                                          };
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetMinLevel:
                        transaction = new SetMinLevelTransaction(null, NextSequenceTransactionId, command.AddressType, command.Address, command.ValueAsByte0)
                                          {
                                              StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.MinLevel)
                                          };
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdOff:
                        transaction = CreateTransaction(new OffCommand(command.AddressType, command.Address));
                        transaction.StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.ActualLevel);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdUp:
                        transaction = CreateTransaction(new UpCommand(command.AddressType, command.Address));
                        // Relative or fading commands use ActualLevelChanging, because the final
                        // level is not known when the command is sent.
                        transaction.StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.ActualLevelChanging);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdDown:
                        transaction = CreateTransaction(new DownCommand(command.AddressType, command.Address));
                        transaction.StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.ActualLevelChanging);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdStepUp:
                        transaction = CreateTransaction(new StepUpCommand(command.AddressType, command.Address));
                        transaction.StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.ActualLevelChanging);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdStepDown:
                        transaction = CreateTransaction(new StepDownCommand(command.AddressType, command.Address));
                        transaction.StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.ActualLevelChanging);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdStepDownAndOff:
                        transaction = CreateTransaction(new StepDownAndOffCommand(command.AddressType, command.Address));
                        transaction.StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.ActualLevelChanging);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdOnAndStepUp:
                        transaction = CreateTransaction(new OnAndStepUpCommand(command.AddressType, command.Address));
                        transaction.StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.ActualLevelChanging);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdRecallMaxLevel:
                        transaction = CreateTransaction(new RecallMaxLevelCommand(command.AddressType, command.Address));
                        transaction.StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.ActualLevel);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdRecallMinLevel:
                        transaction = CreateTransaction(new RecallMinLevelCommand(command.AddressType, command.Address));
                        transaction.StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.ActualLevel);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetMemberOfGroups:
                        // Changes only the configured group membership of every matching device,
                        // with no bus traffic. The value is taken as a whole uint.
                        foreach (var device in Devices.DeviceList)
                        {
                            if (device.MatchesAddress(DaliProtocolType.DaliStandard, command.AddressType, command.Address))
                            {
                                device.PropObjMemberOfGroups.SetValueAndSource(command.ValueAsUint, DaliInstanceProperty.DaliInstancePropertyValueSource.SourcedFromConfiguration);
                            }
                        }
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetSystemFailureLevel:
                        // Each of these settings travels in DTR0, and the following store command
                        // copies it into the setting of the addressed gear. The two commands must
                        // stay in this order.
                        transaction = CreateTransaction(new SetDtr0Command(command.ValueAsByte0),
                                                        new StoreDtrAsSystemFailureLevelCommand(command.AddressType, command.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetPowerOnLevel:
                        transaction = CreateTransaction(new SetDtr0Command(command.ValueAsByte0),
                                                        new StoreDtrAsPowerOnLevelCommand(command.AddressType, command.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetFadeTime:
                        transaction = CreateTransaction(new SetDtr0Command(command.ValueAsByte0),
                                                        new StoreDtrAsFadeTimeCommand(command.AddressType, command.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetFadeRate:
                        transaction = CreateTransaction(new SetDtr0Command(command.ValueAsByte0),
                                                        new StoreDtrAsFadeRateCommand(command.AddressType, command.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdSetDimmingCurve:
                        // The dimming curve command is preceded by enabling device type 6, because
                        // the curve selection belongs to that device type's commands.
                        transaction = CreateTransaction(new SetDtr0Command(command.ValueAsByte0),
                                                        new EnableDeviceTypeCommand(6),
                                                        new SelectDimmingCurveCommand(command.AddressType, command.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdGoToScene:
                        transaction = CreateTransaction(new Std1GoToScene(command.AddressType, command.Address, command.ValueAsByte0));
                        transaction.StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.ActualLevel);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdGoToLastActiveLevel:
                        transaction = CreateTransaction(new GoToLastActiveLevelCommand(command.AddressType, command.Address));
                        transaction.StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.ActualLevel);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetArcValue:
                        transaction = CreateTransaction();
                        // Bit 0x02 of ExtraData adds an Activate before the arc value. Any nonzero
                        // ExtraData adds an enable of type 8 before the direct arc command. For
                        // example, 0x02 gives Enable8, Activate, Enable8, DAPC; 0x01 gives
                        // Enable8, DAPC; 0 gives DAPC alone.
                        if ((command.ExtraData & 0x02) == 0x02)
                        {
                            transaction.AddCommand(new EnableDeviceTypeCommand(8));
                            transaction.AddCommand(new ActivateCommand(command.AddressType, command.Address));
                        }

                        if (command.ExtraData > 0)
                        {
                            transaction.AddCommand(new EnableDeviceTypeCommand(8));
                        }

                        transaction.AddCommand(new DirectArcPowerCommand(command.AddressType, command.Address, command.ValueAsByte0));
                        transaction.StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.ActualLevelDt8);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorTemperature:
                        // The two temperature bytes go into DTR0 and DTR1. Enable of type 8 is
                        // repeated before each extended command, because in DALI it applies only
                        // to the command that directly follows.
                        transaction = CreateTransaction(new SetDtr0Command(command.ValueAsByte0),
                                                        new SetDtr1Command(command.ValueAsByte1),
                                                        new EnableDeviceTypeCommand(8),
                                                        new SetTemporaryColorTemperatureCommand(command.AddressType, command.Address),
                                                        new EnableDeviceTypeCommand(8),
                                                        new ActivateCommand(command.AddressType, command.Address));
                        transaction.StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.Color);
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetMinColorTemperature:
                        // The limit is stored twice with the same DTR0 and DTR1 value, and only
                        // DTR2 changes between the two stores. That is why DTR0 and DTR1 are
                        // loaded once at the start.
                        transaction = CreateTransaction(new SetDtr0Command(command.ValueAsByte0),
                                                        new SetDtr1Command(command.ValueAsByte1),
                                                        new SetDtr2Command(3),
                                                        new EnableDeviceTypeCommand(8),
                                                        new StoreColorTemperatureLimitCommand(command.AddressType, command.Address),
                                                        new SetDtr2Command(1),
                                                        new EnableDeviceTypeCommand(8),
                                                        new StoreColorTemperatureLimitCommand(command.AddressType, command.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetMaxColorTemperature:
                        transaction = CreateTransaction(new SetDtr0Command(command.ValueAsByte0),
                                                        new SetDtr1Command(command.ValueAsByte1),
                                                        new SetDtr2Command(2),
                                                        new EnableDeviceTypeCommand(8),
                                                        new StoreColorTemperatureLimitCommand(command.AddressType, command.Address),
                                                        new SetDtr2Command(0),
                                                        new EnableDeviceTypeCommand(8),
                                                        new StoreColorTemperatureLimitCommand(command.AddressType, command.Address));
                        break;
                    case DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorHsl:
                    {
                        // The packed uint is split into four bytes. Hue and saturation are scaled
                        // to 0..1 and converted at lightness 1, so the colour channels carry full
                        // intensity.
                        DaliGeneric.UIntToAhsl(command.ValueAsUint, out byte alpha, out byte hue, out byte saturation, out byte lightness);

                        var daliBallastDimmingCurveType = DaliBallastDimmingCurveType.Linear;
                        double red;
                        double green;
                        double blue;
                        double white;
                        if ((command.ExtraData & 0x01) == 0x01) // Rgbw usage
                        {
                            DaliGeneric.HslToRgbw(hue / 255d, saturation / 255d, 1d, out red, out green, out blue, out white);
                            // In RGBW use, white is the inverse of saturation, clamped to 0..1.
                            // Saturation 255 gives white 0, and saturation 0 gives white 1, which
                            // is sent as 100 %.
                            white = DaliGeneric.CorrectValueByMinMax(1d - saturation / 255d, 0d, 1d);
                        }
                        else
                        {
                            DaliGeneric.HslToRgb(hue / 255d, saturation / 255d, 1d, out red, out green, out blue);
                            white = DaliGeneric.CorrectValueByMinMax(lightness / 255d * (1d - saturation / 255d), 0d, 1d);
                        }

                        // Each channel is converted from a percentage to an arc byte on the linear
                        // curve and loaded into DTR0, DTR1 and DTR2 before the temporary RGB
                        // command reads them.
                        transaction = CreateTransaction(new SetDtr0Command(DaliGeneric.ConvertArcPercentToByte(daliBallastDimmingCurveType, red * 100, false)),
                                                        new SetDtr1Command(DaliGeneric.ConvertArcPercentToByte(daliBallastDimmingCurveType, green * 100, false)),
                                                        new SetDtr2Command(DaliGeneric.ConvertArcPercentToByte(daliBallastDimmingCurveType, blue * 100, false)),
                                                        new EnableDeviceTypeCommand(8),
                                                        new SetTemporaryRgbDimLevelCommand(command.AddressType, command.Address));

                        if ((command.ExtraData & 0x01) == 0x01)
                        {
                            // DTR0 is loaded again for the white value only after the RGB command
                            // has consumed the earlier DTR0 value.
                            transaction.AddCommand(new SetDtr0Command(DaliGeneric.ConvertArcPercentToByte(daliBallastDimmingCurveType, white * 100, false)));
                            transaction.AddCommand(new EnableDeviceTypeCommand(8));
                            transaction.AddCommand(new SetTemporaryWafDimLevelCommand(command.AddressType, command.Address));
                        }

                        transaction.AddCommand(new EnableDeviceTypeCommand(8));
                        transaction.AddCommand(new ActivateCommand(command.AddressType, command.Address));
                        transaction.StateUpdate = CreateStateUpdate(command, DeviceStateUpdate.UpdateType.ColorRgb);
                        break;
                    }
                }

                // Local-only cases leave the transaction null, so nothing is sent for them.
                if (transaction != null)
                {
                    _transmitter.SendTransaction(transaction);
                }
            }
        }

        private void UpdateDeviceInformationIfStarted()
        {
            // The field holds a HighResolutionCounter microsecond time. Devices.Run therefore runs
            // at most about every 100 ms, and right away on the first call because the field
            // starts at 0.
            if (_nextUpdateConnectionCountdownsMs > HighResolutionCounter.Microseconds)
                return;

            Devices.Run();
            _nextUpdateConnectionCountdownsMs = DaliCommand.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, 100);
        }

        /// <summary>
        /// Makes one step of the current task. When the task is finished, the engine goes Idle and
        /// picks the next item if nothing is queued and the mode is not Manual, either from the
        /// mode's entry item or by jumping along the tree. A queued task then starts with its
        /// event.
        /// </summary>
        private void ExecuteNextTask()
        {
            switch (_currentTask)
            {
                case EngineTaskType.ScanDevices:
                    _taskScanning.Run();
                    break;
                case EngineTaskType.AddressDevices:
                    _taskAdressing.Run();
                    break;
                case EngineTaskType.UpdateProperties:
                    _taskAdc.Run();
                    break;
                case EngineTaskType.Idle:
                    break;
            }

            if (CheckIfCurrentTaskIsFinished())
            {
                _currentTask = EngineTaskType.Idle;
                // A task queued through SwitchToTask or NextTask takes precedence over the
                // automatic choice, and Manual mode never chooses on its own.
                if (_nextTask == EngineTaskType.Idle &&
                    TaskManageMode != TaskManageType.Manual)
                {
                    if (!_skipNextTaskManagTypeAssignment)
                    {
                        // Runs after TaskManageMode was assigned, so the sequence restarts at the
                        // new mode's entry item instead of continuing from the old one.
                        NextTask(_originalTaskManageMode);
                    }
                    else
                    {
                        JumpToNextTaskItem();
                    }
                }
            }

            // The next task starts in the same step in which the previous one finished. It also
            // starts when nothing was running, as after SwitchToTask on an idle engine.
            if (_currentTask == EngineTaskType.Idle && _nextTask != EngineTaskType.Idle)
            {
                switch (_nextTask)
                {
                    case EngineTaskType.ScanDevices:
                        SetLastLineEngineEventArgsType(DaliLineEngineEventArgs.DaliLineEngineEventType.Scanning, new DaliLineEngineEventArgs.DaliLineProgress(0, 0, 100));
                        _taskScanning.StartTask(_nextTaskStartParams);
                        break;
                    case EngineTaskType.AddressDevices:
                        SetLastLineEngineEventArgsType(DaliLineEngineEventArgs.DaliLineEngineEventType.Addressing, new DaliLineEngineEventArgs.DaliLineProgress(0, 0, 100));
                        _taskAdressing.StartTask(_nextTaskStartParams);
                        break;
                    case EngineTaskType.UpdateProperties:
                        SetLastLineEngineEventArgsType(DaliLineEngineEventArgs.DaliLineEngineEventType.Ready, null);
                        _taskAdc.StartTask(_nextTaskStartParams);
                        break;
                    case EngineTaskType.Idle:
                        break;
                }

                // The start parameters are cleared after use, so a later start without new
                // parameters does not reuse them.
                _currentTask = _nextTask;
                _nextTask = EngineTaskType.Idle;
                _nextTaskStartParams = null;
            }
        }

        private void JumpToNextTaskItem()
        {
            // Manual mode never advances along the tree, even when the skip flag is still set.
            if (_originalTaskManageMode == TaskManageType.Manual)
            {
                return;
            }

            if (CurrentTaskItem == null)
            {
                return;
            }

            // The finished item is closed before the jump target is looked up and activated.
            CurrentTaskItem.Finish();
            TaskItem taskItemTmp = _rootTaskItem.GetRelatedTask(CurrentTaskItem.JumpToId);
            // True only when the jump moves into Monitoring from another item. Repeated cycles
            // inside Monitoring do not trigger this.
            bool enteringMonitoring = CurrentTaskItem.Id != TaskItem.ItemId.Monitoring && taskItemTmp.Id == TaskItem.ItemId.Monitoring;
            CurrentTaskItem = taskItemTmp;

            if (CurrentTaskItem == null)
            {
                return;
            }

            CurrentTaskItem.Activate();
            _nextTask = taskItemTmp.TaskType;
            _nextTaskStartParams = taskItemTmp.StartParams;

            // Entering Monitoring turns off the scanning and addressing send-continuously flag and
            // resets the property check.
            if (enteringMonitoring)
            {
                SetTasksSendContinuouslyState(false);
                _taskAdc.ResetCheck();
            }
        }

        private void NextTask(TaskManageType type)
        {
            // Setting the skip flag makes later completions walk the tree, so this entry item is
            // chosen only once per mode assignment.
            _skipNextTaskManagTypeAssignment = true;

            TaskItem taskItem;

            switch (type)
            {
                case TaskManageType.Manual:
                    taskItem = null;
                    break;
                case TaskManageType.ContinuousLoop:
                    taskItem = _rootTaskItem.GetRelatedTask(TaskItem.ItemId.StartupScanning);
                    break;
                case TaskManageType.ScanDevices:
                    taskItem = _rootTaskItem.GetRelatedTask(TaskItem.ItemId.Scanning);
                    break;
                case TaskManageType.ScanDevicesAndRemoveMultipleShortAddresses:
                    taskItem = _rootTaskItem.GetRelatedTask(TaskItem.ItemId.FullScanning);
                    break;
                case TaskManageType.AddressAllDevices:
                    taskItem = _rootTaskItem.GetRelatedTask(TaskItem.ItemId.AddressingAllDevices);
                    break;
                case TaskManageType.AddressUnaddressedDevices:
                    taskItem = _rootTaskItem.GetRelatedTask(TaskItem.ItemId.PreAddressingScanning);
                    break;
                // StartSendContinuously starts at the same item as ContinuousLoop. A value outside
                // the listed modes throws, and RunEngineLoop logs the exception.
                case TaskManageType.StartSendContinuously:
                    taskItem = _rootTaskItem.GetRelatedTask(TaskItem.ItemId.StartupScanning);
                    break;
                case TaskManageType.RemoveAllInputsAfterInputTypeChange:
                    taskItem = _rootTaskItem.GetRelatedTask(TaskItem.ItemId.Refresh);
                    // The device update with true runs when the Refresh item is chosen, before
                    // that scan task starts.
                    _devices.UpdateDevices4MainThread(true);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // In Manual mode CurrentTaskItem becomes null and no task is queued.
            CurrentTaskItem = taskItem;
            if (taskItem == null)
                return;

            _nextTask = taskItem.TaskType;
            _nextTaskStartParams = taskItem.StartParams;
        }

        private void SendContinuouslyIfItIsTime()
        {
            // Each toggle is scheduled half a blink period ahead, so one on and one off together
            // fill a full identification blink period.
            if (_sendContinuouslyState && _sendContinuouslyTimeMs < HighResolutionCounter.Microseconds)
            {
                _sendContinuouslyTime1 = !_sendContinuouslyTime1;
                SetBroadcastLight(_sendContinuouslyTime1);
                _sendContinuouslyTimeMs = DaliCommand.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, DaliDevice.IdentificationBlinkPeriodMs / 2);
            }
        }
        #endregion

        #region Local device manage

        private void HandleDeviceConfigCommands()
        {
            // Stops between operations when an end of the thread is requested. Operations still in
            // the queue stay there for a later run.
            while (!_engineThreadEndRequest && _limitedConcurrentQueueDeviceConfigOperation.TryDequeue(out var deviceConfigOperation))
            {
                ExecuteDeviceConfigOperation(deviceConfigOperation);
            }
        }

        /// <summary>
        /// Runs one queued configuration operation on the engine thread. Unknown action types
        /// throw, and the loop's catch logs this, which leaves the remaining queue for the next
        /// iteration.
        /// </summary>
        private void ExecuteDeviceConfigOperation(DeviceConfigOperation deviceConfigOperation)
        {
            if (deviceConfigOperation == null)
                return;

            var action = deviceConfigOperation.Action;
            switch (action)
            {
                case DeviceConfigOperation.ActionType.AssignDeviceConfig:
                    {
                        LocalLineDeviceConfiguration localLineDeviceConfiguration = Configs.GetLocalLineDeviceConfiguration(deviceConfigOperation.ProtocolType, deviceConfigOperation.ShortAddress);
                        var device = Devices.GetDeviceFromList(deviceConfigOperation.ProtocolType, deviceConfigOperation.ShortAddress);
                        // The live device takes over the configured id only for device-level
                        // operations, where InstanceNo is 0xFF.
                        if (device != null && deviceConfigOperation.InstanceNo == 0xFF)
                            device.DeviceId = deviceConfigOperation.DeviceId;

                        var deviceConfigurationChanged = false;
                        // A configuration is created only when none exists for this protocol and
                        // address. A protocol type with no case leaves it null, and the operation
                        // then does nothing more.
                        if (localLineDeviceConfiguration == null)
                        {
                            switch (deviceConfigOperation.ProtocolType)
                            {
                                case DaliProtocolType.DaliStandard:
                                    localLineDeviceConfiguration = new LocalDeviceConfiguration(deviceConfigOperation.ShortAddress,
                                        deviceConfigOperation.DeviceId, deviceConfigOperation.DeviceType);
                                    deviceConfigurationChanged = true;
                                    break;
                                case DaliProtocolType.SyrovioInput:
                                    localLineDeviceConfiguration = new KnxDaliLocalLineDeviceConfiguration(deviceConfigOperation.ShortAddress,
                                        deviceConfigOperation.DeviceId, deviceConfigOperation.DeviceType);
                                    deviceConfigurationChanged = true;
                                    break;
                                case DaliProtocolType.DaliInput:
                                    // DaliInput configurations take the device id only when
                                    // InstanceNo is 0xFF, and Guid.Empty otherwise.
                                    localLineDeviceConfiguration = new MtpLocalLineDeviceConfiguration(deviceConfigOperation.ShortAddress,
                                        deviceConfigOperation.InstanceNo == 0xFF ? deviceConfigOperation.DeviceId : Guid.Empty, null);
                                    deviceConfigurationChanged = true;
                                    break;
                            }
                        }

                        if (localLineDeviceConfiguration != null)
                        {
                            // Group parameters are applied only to a newly created configuration,
                            // and only when it is a LocalDeviceConfiguration. The new
                            // configuration is then added to Configs.
                            if (deviceConfigurationChanged)
                            {
                                (localLineDeviceConfiguration as LocalDeviceConfiguration)?.ApplyGroupParameters(deviceConfigOperation.ConfigurationParameters);
                                Configs.AddItem(localLineDeviceConfiguration);
                            }

                            // For input devices, the instance info is applied first, and the
                            // register's clear mask is appended to the parameters so the property
                            // mapping that follows also receives it.
                            if (deviceConfigOperation.ProtocolType == DaliProtocolType.DaliInput && deviceConfigOperation.InputInstances != null)
                            {
                                //Update input type and instance of input register of the input device.
                                MtpLocalLineDeviceConfiguration inputDeviceConfiguration = (MtpLocalLineDeviceConfiguration)localLineDeviceConfiguration;
                                inputDeviceConfiguration.SetInputInstanceInfo(deviceConfigOperation.InputInstances);
                                deviceConfigOperation.ConfigurationParameters.Add(new DaliKeyValuePair(DaliDevicePropertyIds.PropIdInpClearInstanceIds, inputDeviceConfiguration.InputRegister.GetClearMask()));
                            }

                            localLineDeviceConfiguration.SetPropertyValuesFromKeyValueMap(localLineDeviceConfiguration.DeviceType, deviceConfigOperation.ConfigurationParameters);
                        }

                        break;
                    }
                case DeviceConfigOperation.ActionType.RemoveDeviceConfig:
                    {
                        Configs.RemoveItem(deviceConfigOperation.ProtocolType, deviceConfigOperation.ShortAddress, deviceConfigOperation.InstanceNo);
                        break;
                    }
                case DeviceConfigOperation.ActionType.ClearDeviceConfigs:
                    {
                        Configs.RemoveItems();
                        break;
                    }
                case DeviceConfigOperation.ActionType.UpdateDeviceConfigProperties:
                    {
                        // Only MemberOfGroups is read from the parameters. If there is no matching
                        // configuration for the device id, nothing happens.
                        DaliKeyValuePair memberInGroupsPair = deviceConfigOperation.ConfigurationParameters.Find(item => item.Key == DaliDevicePropertyIds.PropIdMemberOfGroups);
                        if (memberInGroupsPair != null)
                        {
                            var deviceConfiguration = (LocalDeviceConfiguration)Configs.GetDeviceConfigFromList(deviceConfigOperation.DeviceId, deviceConfigOperation.ProtocolType);
                            if (deviceConfiguration != null)
                            {
                                deviceConfiguration.MemberInGroups.Value = (uint)memberInGroupsPair.Value;
                            }
                        }

                        break;
                    }
                case DeviceConfigOperation.ActionType.DeleteRealDeviceShortAddress:
                    {
                        // Identification is turned off before the device loses the address it is
                        // identified by.
                        Devices.ChangeDeviceIdentificationState(deviceConfigOperation.ProtocolType, deviceConfigOperation.ShortAddress, false);

                        // DTR value 0xFF is stored as the short address of the device at its
                        // current address. Each protocol uses its own pair of commands.
                        DaliTransaction sequence = new DaliTransaction(null, NextSequenceTransactionId, null);

                        switch (deviceConfigOperation.ProtocolType)
                        {
                            case DaliProtocolType.DaliStandard:
                                sequence.AddCommand(new SetDtr0Command(0xFF));
                                sequence.AddCommand(new StoreDtrAsShortAddressCommand(DaliAddressType.Single, deviceConfigOperation.ShortAddress));
                                break;
                            case DaliProtocolType.SyrovioInput:
                                sequence.AddCommand(new KnxDaliSetDtrCommand(0xFF));
                                sequence.AddCommand(new KnxDaliStoreDtrAsShortAddressCommand(DaliAddressType.Single, deviceConfigOperation.ShortAddress));
                                break;
                            case DaliProtocolType.DaliInput:
                                sequence.AddCommand(new MtpSetDtrCommand(0xFF));
                                sequence.AddCommand(new MtpStoreDtrAsShortAddressCommand(DaliAddressType.Single, deviceConfigOperation.ShortAddress));
                                break;
                        }

                        _transmitter.SendTransaction(sequence);
                        break;
                    }
                case DeviceConfigOperation.ActionType.ModifyRealDeviceShortAddress:
                    {
                        DaliKeyValuePair newShortAddressPair = deviceConfigOperation.ConfigurationParameters.Find(item => item.Key == "NewShortAddress");
                        // Runs only when the new address is a byte below 0xFF, the old address
                        // holds a device, and the new address is still free.
                        if (newShortAddressPair?.Value is byte newShortAddress)
                        {
                            if (newShortAddress < 0xFF)
                            {
                                var device = Devices.GetDeviceFromList(deviceConfigOperation.ProtocolType, deviceConfigOperation.ShortAddress);
                                var newDevice = Devices.GetDeviceFromList(deviceConfigOperation.ProtocolType, newShortAddress);
                                if (device != null && newDevice == null)
                                {
                                    // DaliStandard and SyrovioInput store the byte from
                                    // GenerateAddressByte. DaliInput stores the new address number
                                    // as it is.
                                    DaliCommand.GenerateAddressByte(DaliAddressType.Single, newShortAddress, true, deviceConfigOperation.ProtocolType, out byte halfValue);
                                    // The device-level configuration at the old address is removed
                                    // and identification there is switched off before the address
                                    // changes.
                                    Configs.RemoveItem(deviceConfigOperation.ProtocolType, deviceConfigOperation.ShortAddress, 0xFF);
                                    Devices.ChangeDeviceIdentificationState(deviceConfigOperation.ProtocolType, deviceConfigOperation.ShortAddress, false);
                                    DaliTransaction sequence = new DaliTransaction(null, NextSequenceTransactionId, null);

                                    switch (deviceConfigOperation.ProtocolType)
                                    {
                                        case DaliProtocolType.DaliStandard:
                                            sequence.AddCommand(new SetDtr0Command(halfValue));
                                            sequence.AddCommand(new StoreDtrAsShortAddressCommand(DaliAddressType.Single, deviceConfigOperation.ShortAddress));
                                            break;
                                        case DaliProtocolType.SyrovioInput:
                                            sequence.AddCommand(new KnxDaliSetDtrCommand(halfValue));
                                            sequence.AddCommand(new KnxDaliStoreDtrAsShortAddressCommand(DaliAddressType.Single, deviceConfigOperation.ShortAddress));
                                            break;
                                        case DaliProtocolType.DaliInput:
                                            sequence.AddCommand(new MtpSetDtrCommand(newShortAddress));
                                            sequence.AddCommand(new MtpStoreDtrAsShortAddressCommand(DaliAddressType.Single, deviceConfigOperation.ShortAddress));
                                            break;
                                    }

                                    _transmitter.SendTransaction(sequence);
                                    // A scan is requested at the new address, so the moved device
                                    // shows up again under its new short address.
                                    Devices.RequestScan(deviceConfigOperation.ProtocolType, newShortAddress);
                                }
                            }
                        }

                        break;
                    }
                case DeviceConfigOperation.ActionType.RescanRealDevice:
                    {
                        // Only marks the device. The scan itself happens where IsScanPending is
                        // evaluated.
                        var scanDevice = Devices.GetDeviceFromList(deviceConfigOperation.ProtocolType, deviceConfigOperation.ShortAddress);
                        if (scanDevice != null)
                        {
                            scanDevice.IsScanPending = true;
                        }

                        break;
                    }
                case DeviceConfigOperation.ActionType.RemoveRealDevice:
                    // Removes every configuration for this address, instead of a single instance
                    // as RemoveDeviceConfig does.
                    Configs.RemoveItems(deviceConfigOperation.ProtocolType, deviceConfigOperation.ShortAddress);
                    Devices.ChangeDeviceIdentificationState(deviceConfigOperation.ProtocolType, deviceConfigOperation.ShortAddress, false);
                    break;
                case DeviceConfigOperation.ActionType.ResetRealDevice:
                    {
                        var device = Devices.GetDeviceFromList(deviceConfigOperation.ProtocolType, deviceConfigOperation.ShortAddress);
                        if (device != null)
                        {
                            // Each protocol gets the same shape of sequence: reset, delay, query
                            // reset state, terminate, delay.
                            DaliTransaction sequence = new DaliTransaction(null, NextSequenceTransactionId, null);
                            switch (deviceConfigOperation.ProtocolType)
                            {
                                case DaliProtocolType.DaliStandard:
                                    sequence.AddCommand(new ResetCommand(DaliAddressType.Single, deviceConfigOperation.ShortAddress));
                                    sequence.AddCommand(new DelayCommand());
                                    sequence.AddCommand(new QueryResetStateCommand(DaliAddressType.Single, deviceConfigOperation.ShortAddress));
                                    sequence.AddCommand(new TerminateCommand());
                                    sequence.AddCommand(new DelayCommand());
                                    break;
                                case DaliProtocolType.SyrovioInput:
                                    sequence.AddCommand(new KnxDaliResetCommand(DaliAddressType.Single, deviceConfigOperation.ShortAddress));
                                    sequence.AddCommand(new KnxDaliDelayCommand());
                                    sequence.AddCommand(new KnxDaliQueryResetStateCommand(DaliAddressType.Single, deviceConfigOperation.ShortAddress));
                                    sequence.AddCommand(new KnxDaliTerminateCommand());
                                    sequence.AddCommand(new KnxDaliDelayCommand());
                                    break;
                                case DaliProtocolType.DaliInput:
                                    sequence.AddCommand(new MtpResetCommand(DaliAddressType.Single, deviceConfigOperation.ShortAddress));
                                    sequence.AddCommand(new MtpDelayCommand());
                                    sequence.AddCommand(new MtpQueryResetStateCommand(DaliAddressType.Single, deviceConfigOperation.ShortAddress));
                                    sequence.AddCommand(new MtpTerminateCommand());
                                    sequence.AddCommand(new MtpDelayCommand());
                                    break;
                            }

                            _transmitter.SendTransaction(sequence);
                            // The device is marked for a rescan so that its state after the reset
                            // is read again.
                            device.IsScanPending = true;
                        }

                        break;
                    }
                default:
                    // Action types without a case are reported as an exception instead of being
                    // skipped silently.
                    throw new ArgumentOutOfRangeException();
            } // switch
        }

        #endregion
    }
}
