using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Model;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// Helper class to manage the rdm topology and communicate with rdm device(s)
    /// </summary>
    internal sealed class RdmTopology : IDisposable
    {
        #region Members

        /// <summary>
        /// log4net Helper
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Is the rdm topology enabled?
        /// </summary>
        private bool _isEnabled;

        /// <summary>
        /// Active discovery tasks, keyed by their task id.
        /// </summary>
        private readonly ConcurrentDictionary<int, Task> _activeTasks = new ConcurrentDictionary<int, Task>();

        /// <summary>
        /// Is useful to stop all tasks managed inside this topology.
        /// </summary>
        private CancellationTokenSource _topologyTokenSource = new CancellationTokenSource();

        /// <summary>
        /// The port this topology is running on.
        /// </summary>
        private readonly RdmPort _port;

        /// <summary>
        /// Assigns the discovery tasks of this topology.
        /// </summary>
        private readonly RdmTopologyDiscovery _topologyDiscovery;

        /// <summary>
        /// Observes the topology and processes the scheduled tasks.
        /// </summary>
        private RdmTopologyObserver _rdmTopologyObserver;

        /// <summary>
        /// Rediscovers the devices of the topology.
        /// </summary>
        private RdmRediscovery _rdmTopologyRediscovery;

        /// <summary>
        /// Timer based discovery mechanism.
        /// </summary>
        private RdmDiscoveryTimer _rdmDiscoveryTimer;

        /// <summary>
        /// Notification based discovery mechanism.
        /// </summary>
        private RdmNotificationDiscovery _rdmNotification;

        /// <summary>
        /// Second notification based discovery mechanism.
        /// </summary>
        private RdmNotificationNew _rdmNotificationNew;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new rdm discovery task inside the own logical model
        /// </summary>
        /// <param name="port">Rdm Port</param>
        public RdmTopology(RdmPort port)
        {
            _port = port;
            _topologyDiscovery = new RdmTopologyDiscovery(port);
        }

        #endregion

        #region IDisposable Member

        private bool _disposed;

        /// <summary>
        /// Interface member from IDisposable; will be called when downstream instance call Dispose();
        /// </summary>
        public void Dispose()
        {
            // Dispose runs only once; Stop returns early when disabled, so StopDiscoveryMechanisms
            // and the Dispose calls below still run, and the three mechanisms get disposed a
            // second time after StopDiscoveryMechanisms.
            if (!_disposed)
            {
                _disposed = true;
                Stop();
                StopDiscoveryMechanisms();
                _rdmDiscoveryTimer?.Dispose();
                _rdmNotification?.Dispose();
                _rdmNotificationNew?.Dispose();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Is the rdm topology enabled?
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            private set { _isEnabled = value; }
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// Is raised when a device has been rediscovered on the root.
        /// </summary>
        internal event EventHandler<RdmRootDeviceRediscoveredEventArgs> DeviceRediscoveredOnRoot;

        /// <summary>
        /// Is a device loast (informs all other classes)
        /// </summary>
        internal event EventHandler<RdmDeviceLostEventArgs> DeviceLost;

        /// <summary>
        /// Is send if something change (device found/removed) in port.
        /// This event is abandon from discovery & notification class.
        /// </summary>
        internal event EventHandler<RdmDeviceDiscoveryEventArgs> DeviceDiscoveryProcess;

        #endregion

        #region Interface
        
        /// <summary>
        /// Queues up the transmission of a fire and forget Rdm command to the device
        /// </summary>
        /// <param name="uid">UnitId</param>
        /// <param name="command">Request</param>
        public void TransmitFireAndForget(IRdmDeviceId uid, IRdmCommand command)
        {
            TransmitFireAndForget(new RdmTaskFireAndForget(uid, command, _port), RdmSchedulerPriority.InstantOnce);
        }

        /// <summary>
        /// Queues up the transmission of a notification as an Rdm command to the device
        /// </summary>
        /// <param name="notification">Notification to be sent</param>
        public void SendNotification(RdmNotification notification)
        {
            // The cast throws if the notification's element id is not an IRdmTopologyElementId; a
            // null fixture identifier sends nothing.
            var fixtureIdentifier = ((IRdmTopologyElementId)notification.RdmModelElementId).ToFixtureIdentifier();

            if (fixtureIdentifier != null)
            {
                RdmDeviceTask task = null;

                var sensorNotification = notification;
                switch (notification.RdmParameterId)
                {
                    case RdmParameterId.SensorValue:
                        // A SensorValue id carried by another notification type leaves task null,
                        // and TransmitFireAndForget then gets null, which IsValid is relied on to
                        // reject.
                        if (!(sensorNotification is RdmNotificationSensorValue notificationSensorValue))
                            break;

                        task = new RdmTaskSensorValue(fixtureIdentifier.Value, _port,
                            notificationSensorValue.SensorIndex);
                        break;
                    case RdmParameterId.QueuedMesssage:
                        task = new RdmTaskQueuedMessage(fixtureIdentifier.Value, _port,
                            RdmStatusMessageType.Advisory, 0);
                        break;
                    case RdmParameterId.StatusMessages:
                        task = new RdmTaskStatusMessages(fixtureIdentifier.Value, _port,
                            RdmStatusMessageType.Advisory);
                        break;
                    // Any other parameter id is sent as a status id description request for that
                    // id.
                    default:
                        task = new RdmTaskStatusIdDescription(fixtureIdentifier.Value, _port, notification.RdmParameterId);
                        break;
                }

                TransmitFireAndForget(task, RdmSchedulerPriority.InstantOnce);
            }
        }

        /// <summary>
        /// Start all internal processes
        /// </summary>
        internal void Start()
        {
            if (!IsEnabled)
            {
                // A fresh token source is needed because a source cancelled by an earlier Stop
                // cannot be reset.
                _topologyTokenSource = new CancellationTokenSource();
                RegisterDiscoveryMechanisms();

                // The observer and rediscovery are built after registration because they take the
                // freshly created timer and notification instances.
                _rdmTopologyObserver = new RdmTopologyObserver(_rdmDiscoveryTimer, _port);
                _rdmTopologyRediscovery = new RdmRediscovery(_rdmNotification, _port);
                // The first assignment is a rediscovery, not the observer round.
                _topologyDiscovery.TryAssignTask(_rdmTopologyRediscovery);

                IsEnabled = true;
            }
        }

        /// <summary>
        /// Stop all internal processes
        /// </summary>
        internal void Stop()
        {
            if (IsEnabled)
            {
                // Order matters: cancel first, then wait for every discovery task, and only then
                // unhook the mechanisms, so a running transmission never raises events into
                // handlers that are being detached.
                _topologyTokenSource.Cancel();
                // WaitAll rethrows an AggregateException if any discovery task was cancelled or
                // faulted; it is logged so the shutdown below still runs.
                try
                {
                    Task.WaitAll(_activeTasks.Values.ToArray());
                }
                catch (AggregateException ex)
                {
                    _log.Debug("Discovery task ended cancelled or faulted while stopping the topology.", ex);
                }
                _activeTasks.Clear();
                StopDiscoveryMechanisms();
                IsEnabled = false;
            }
        }

        /// <summary>
        /// This method can be used to stop an running discovery round; it doesn't interrupt a running task.
        /// </summary>
        internal void StopDiscovery()
        {
            _topologyDiscovery.StopDiscovery();
        }

        /// <summary>
        /// Add a new Rdm Task inside the current Round; will be removed after execution.
        /// </summary>
        /// <param name="task">Rdm task to be processed.</param>
        /// <param name="setPriority">The requested priority.</param>
        internal void TransmitFireAndForget(RdmSchedulerTask task, RdmSchedulerPriority setPriority)
        {
            if (IsEnabled)
            {
                // The task reaches the observer only while the topology is enabled; before Start
                // or after Stop it is dropped without notice.
                if (RdmSchedulerTask.IsValid(task, null))
                {
                    _rdmTopologyObserver?.SetTask(task, setPriority);

                    if (setPriority == RdmSchedulerPriority.InstantOnce)
                    {
                        // Instant tasks will be processed only inside a new rdm round; which is possible when a stop command is passed by
                        // this method -> StopIfInstantTaskListIsEmpty = true;    
                        if (!ReferenceEquals(_topologyDiscovery.DiscoveryType, _rdmTopologyObserver) && _rdmTopologyObserver != null)
                        {
                            _rdmTopologyObserver.StopIfInstantTaskListIsEmpty = true;
                            // Cleared here so this stop does not report a completed round;
                            // DiscoveryProcess sets it back to true for the round it starts.
                            _rdmTopologyObserver.NotifyRoundCompletedAfterInstantTaskListIsEmpty = false;
                            _port.PerformScheduledDiscovery(() => PerformStandardDiscovery());
                        }

                        // Only one transmission task is started while the port reports a running
                        // discovery; a queued instant task is picked up by that running round
                        // instead.
                        if (!_port.IsDiscoveryRunning)
                        {
                            // The task is created with the topology token, so a task not yet
                            // started when Stop cancels the token never runs, and Stop's WaitAll
                            // sees it as cancelled.
                            var discoveryTask = new Task(() => DiscoveryProcess(), _topologyTokenSource.Token, TaskCreationOptions.LongRunning);
                            // The continuation removes the task from _activeTasks; it also uses
                            // the topology token, so after cancellation the entry stays until Stop
                            // clears the dictionary.
                            discoveryTask.ContinueWith((t) => DiscoveryCompleted(t), _topologyTokenSource.Token);
                            // Registered before Start so the continuation's TryRemove can never
                            // run ahead of the insert and leave a stale entry behind.
                            _activeTasks[discoveryTask.Id] = discoveryTask;
                            discoveryTask.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove a rdm task by the intern queue.
        /// </summary>
        /// <param name="_task">Is the element that needed to be removed.</param>
        /// <returns>Has the element been removed.</returns>
        internal bool RemoveFireAndForgetTask(RdmSchedulerTask _task)
        {
            // Returns false when no observer exists yet, i.e. before the first Start.
            return _rdmTopologyObserver != null && _rdmTopologyObserver.RemoveTask(_task);
        }

        /// <summary>
        /// Remove a rdm task by the intern queue.
        /// </summary>
        /// <param name="_task">Is the element that needed to be removed.</param>
        internal void RemoveImmediatelyInternalTask(RdmSchedulerTask _task)
        {
            _rdmTopologyObserver?.RemoveInternalTask(_task);
        }

        /// <summary>
        /// Sets a task with a priority.
        /// </summary>
        /// <param name="task">Task to be set.</param>
        /// <param name="newPriority">Priority to be set.</param>
        internal void SetPriority(RdmSchedulerTask task, RdmSchedulerPriority newPriority)
        {
            _rdmTopologyObserver?.SetPriority(task, newPriority);
        }

        /// <summary>
        /// Set all tasks with a priority.
        /// </summary>
        /// <param name="tasks">Tasks to be set.</param>
        internal void SetPriority(List<RdmDeviceTask> tasks)
        {
            _rdmTopologyObserver?.SetTask(tasks);
        }

        /// <summary>
        /// Performs a full discovery
        /// </summary>
        /// <param name="forceBroadcast">Should the port perform a discovery as well?</param>
        internal void PerformDiscovery(bool forceBroadcast = true)
        {
            // Rediscovery is assigned first; the broadcast discovery on the port is optional.
            _topologyDiscovery.TryAssignTask(_rdmTopologyRediscovery);
            if (forceBroadcast)
            {
                _port.PerformDiscovery();
            }
        }

        #endregion

        #region Discovery Registration

        /// <summary>
        /// Registers the different discovery mechanisms
        /// </summary>
        private void RegisterDiscoveryMechanisms()
        {
            _rdmDiscoveryTimer = new RdmDiscoveryTimer(_port);
            _rdmDiscoveryTimer.DeviceLost += OnDeviceLost;
            _rdmDiscoveryTimer.DeviceRecognized += OnDeviceDiscoveryCompleted;

            _rdmNotification = new RdmNotificationDiscovery(_port);
            _rdmNotification.DeviceDiscoveryProcess += OnDeviceDiscoveryProcess;
            _rdmNotification.DeviceRediscoveredOnRoot += OnDeviceRediscoveredOnRoot;
            _rdmNotification.DeviceLost += OnDeviceLost;
            _rdmNotification.DiscoveryResetRequested += OnDiscoveryResetRequested;

            _rdmNotificationNew = new RdmNotificationNew(_port);
            _rdmNotificationNew.DeviceDiscoveryProcess += OnDeviceDiscoveryProcess;
            _rdmNotificationNew.DeviceRediscoveredOnRoot += OnDeviceRediscoveredOnRoot;
            _rdmNotificationNew.DeviceLost += OnDeviceLost;
            _rdmNotificationNew.DiscoveryResetRequested += OnDiscoveryResetRequested;
        }

        /// <summary>
        /// Unregisters the different discovery mechanisms
        /// </summary>
        private void StopDiscoveryMechanisms()
        {
            // Each mechanism is detached before it is disposed; the fields keep pointing at the
            // disposed instances until the next Start replaces them.
            if (_rdmDiscoveryTimer != null)
            {
                _rdmDiscoveryTimer.DeviceLost -= OnDeviceLost;
                _rdmDiscoveryTimer.DeviceRecognized -= OnDeviceDiscoveryCompleted;
                _rdmDiscoveryTimer.Dispose();
            }

            if (_rdmNotification != null)
            {
                _rdmNotification.DeviceDiscoveryProcess -= OnDeviceDiscoveryProcess;
                _rdmNotification.DeviceRediscoveredOnRoot -= OnDeviceRediscoveredOnRoot;
                _rdmNotification.DeviceLost -= OnDeviceLost;
                _rdmNotification.DiscoveryResetRequested -= OnDiscoveryResetRequested;
                _rdmNotification.Dispose();
            }

            if (_rdmNotificationNew != null)
            {
                _rdmNotificationNew.DeviceDiscoveryProcess -= OnDeviceDiscoveryProcess;
                _rdmNotificationNew.DeviceRediscoveredOnRoot -= OnDeviceRediscoveredOnRoot;
                _rdmNotificationNew.DeviceLost -= OnDeviceLost;
                _rdmNotificationNew.DiscoveryResetRequested -= OnDiscoveryResetRequested;
                _rdmNotificationNew.Dispose();
            }
        }

        #endregion

        #region Eventhandler

        private void OnDiscoveryResetRequested(object sender, EventArgs e)
        {
            // A reset flips the assignment: while the observer round is active a rediscovery is
            // assigned, otherwise the observer round, followed by a port discovery in both cases.
            if (ReferenceEquals(_topologyDiscovery.DiscoveryType, _rdmTopologyObserver))
            {
                _topologyDiscovery.TryAssignTask(_rdmTopologyRediscovery);
            }
            else
            {
                _topologyDiscovery.TryAssignTask(_rdmTopologyObserver);
            }

            _port.PerformDiscovery();
        }

        private void OnDeviceRediscoveredOnRoot(object sender, RdmRootDeviceRediscoveredEventArgs e)
        {
            DeviceRediscoveredOnRoot?.Invoke(sender, e);
        }

        /// <summary>
        /// Transmission of a device has completed.
        /// </summary>
        /// <param name="sender">Can be anything.</param>
        /// <param name="args">Invocating arguments</param>
        private void OnDeviceDiscoveryProcess(object sender, RdmDeviceDiscoveryEventArgs args)
        {
            // Timer data for a fixture is reset only after a completed full discovery or when the
            // device had been lost; both manufacturer and device id must be present.
            if (args.EventType == RdmDeviceDiscoveryEventType.DiscoveryCompleted)
            {
                var defaultModelElementIdentifier = (IRdmTopologyElementId)args.Element.Id;
                if (defaultModelElementIdentifier.TargetModelElement == RdmModelElementTarget.Fixture)
                {
                    if (defaultModelElementIdentifier.ManufacturerId.HasValue)
                    {
                        if (defaultModelElementIdentifier.DeviceId.HasValue)
                        {
                            var uniqueId = new RdmUniqueId(defaultModelElementIdentifier.ManufacturerId.Value, defaultModelElementIdentifier.DeviceId.Value);
                            if (args.DiscoveryType == RdmDiscoveryType.Full || args.DeviceWasLost)
                            {
                                _rdmDiscoveryTimer.ResetDataForDevice(uniqueId);
                            }
                        }
                    }
                }
            }

            // Forwarded with this topology as sender, unlike the lost and rediscovered events,
            // which keep the original sender.
            DeviceDiscoveryProcess?.Invoke(this, args);
        }

        private void OnDeviceDiscoveryCompleted(object sender, RdmIdentifier args)
        {
            // Each recognised device creates a new rediscovery bound to the second notification
            // mechanism, not the shared _rdmTopologyRediscovery.
            _topologyDiscovery.TryAssignTask(new RdmRediscovery(_rdmNotificationNew, _port));
        }

        /// <summary>
        /// A device has been lost.
        /// </summary>
        /// <param name="sender">Can be anything.</param>
        /// <param name="args">Has to be Rdm DeviceId.</param>
        private void OnDeviceLost(object sender, RdmDeviceLostEventArgs args)
        {
            if (args != null)
            {
                // Invalid identifiers are dropped without raising DeviceLost or resetting any
                // data.
                if (args.Identifier.IsValid)
                {
                    // Subscribers are told before the timer and notification data for the device
                    // are reset.
                    DeviceLost?.Invoke(sender, args);
                    _rdmDiscoveryTimer.ResetDataForDevice(args.Identifier);
                    _rdmNotification.ResetDataForDevice(args.Identifier);
                }
            }
        }

        /// <summary>
        /// Has to be called by the round timer, performs a new complete search for rdm devices.
        /// </summary>
        private void PerformStandardDiscovery()
        {
            _topologyDiscovery.TryAssignTask(_rdmTopologyObserver);
        }

        #endregion

        #region Execution

        /// <summary>
        /// Is the discovery task itself.
        /// </summary>
        private void DiscoveryProcess()
        {
            if (_rdmTopologyObserver != null)
            {
                // Both flags are set so the observer ends the round once instant tasks are done
                // and reports the round as completed.
                _rdmTopologyObserver.StopIfInstantTaskListIsEmpty = true;
                _rdmTopologyObserver.NotifyRoundCompletedAfterInstantTaskListIsEmpty = true;
            }

            // Blocks on this long-running thread until the port transmission returns or the
            // topology token is cancelled.
            _port.Transmission(_topologyTokenSource.Token);
        }

        /// <summary>
        /// The discovery task has been finished.
        /// </summary>
        /// <param name="task">Is the task itself.</param>
        private void DiscoveryCompleted(Task task)
        {
            _activeTasks.TryRemove(task.Id, out var dummy);
        }
        #endregion
    }
}
