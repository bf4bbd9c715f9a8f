/*
 * Runs RDM discovery for one port device by letting a DiscoveryTypeContext switch between a
 * standard discovery type and a scheduler-based one. Each type is driven by discovery state
 * objects that Enable creates. Scheduled tasks go to the scheduler-based type. An InstantOnce task
 * also moves the context onto that type through the port's ExecuteDelegate, and if the port is not
 * being processed it starts a long-running task that runs the port's Process loop under the
 * engine's cancellation token. Events from the states are forwarded as the engine's own events,
 * and each completed discovery round flips the context between the two types. Enable must run
 * before tasks are accepted; Disable cancels the loops, waits for them and unhooks the states.
 */
using Torverex.Contracts.Internal.Rdm;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Logic.DiscoveryTypes;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Logic.Scheduler.Tasks;
using Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Misc;
using Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Read;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.RdmRequests;
using Torverex.Devices.Rdm.StateMachine;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// Kapselt die <see cref="RdmDeviceSchedulerTaskBase"/> Stack.
    /// </summary>
    /// <remarks>
    /// Die <see cref="_schedulerBasedDiscoveryType"/> und <see cref="_standardDiscoveryType"/> Referenzen sind optional. Um diese Sachen vernünftig zu laden lohnt es sich nicht ein darüríberliegendes
    /// Klassen-Interface zur Abstraktion zu implementieren. Sollten weitere Diskoverey-Typen necessary sein, muss dieses Design ohnehin überarbeitet werden.
    /// </remarks>
    internal class RdmEngine
        : IDisposable
    {
        #region Private Fields

        private readonly ILog _log = LogManager.GetLogger("Log", "RDM Engine");
        
        /// <summary>
        /// Shared port device handed to every state, task and discovery type created here.
        /// </summary>
        private readonly RdmPortDevice _portDevice;
        /// <summary>
        /// Created once in the constructor and kept across Enable/Disable cycles; it holds
        /// whichever discovery type is current.
        /// </summary>
        private readonly DiscoveryTypeContext _context;
        /// <summary>
        /// Null until the first Enable, which replaces it with a type built on the parameter-values
        /// state of that call.
        /// </summary>
        private SchedulerBasedDiscoveryType _schedulerBasedDiscoveryType;
        /// <summary>
        /// Null until the first Enable; it is the type the context starts on and returns to after a
        /// scheduler-based round.
        /// </summary>
        private StandardDiscoveryType _standardDiscoveryType;

        private bool _isDisposed;
        /// <summary>
        /// Replaced on each Enable and cancelled by Disable; its token is passed to every
        /// Process-loop task and to that task's continuation.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Running Process-loop tasks keyed by Task.Id; a continuation removes each entry when its
        /// task ends, and Disable waits on all remaining entries.
        /// </summary>
        private readonly ConcurrentDictionary<int, System.Threading.Tasks.Task> _schedulerTasks = new ConcurrentDictionary<int, System.Threading.Tasks.Task>();

        // States
        private RdmParameterValuesDiscoveryState _updateParametersDiscoveryState;
        /// <summary>
        /// Recreated by RegisterStates on every Enable; the parameter-values state feeds the
        /// scheduler-based type and this one the standard type.
        /// </summary>
        private RdmUpdateDeviceDiscoveryState _updateDeviceDiscoveryState;
        /// <summary>
        /// Used only when HandleFullDiscoveryNeeded installs a fresh StandardDiscoveryType built on
        /// it.
        /// </summary>
        private RdmCompleteDeviceDiscoveryState _fullDeviceDiscoveryState;

        #endregion

        /// <summary>
        /// The constructor does not enable the engine, so the states and discovery types stay null
        /// until Enable runs.
        /// </summary>
        public RdmEngine(RdmPortDevice portDevice)
        {
            _portDevice = portDevice;

            // Init DiscoveryType-based Context
            _context = new DiscoveryTypeContext(portDevice);
        }

        #region Internal events

        /// <summary>
        /// Re-raised with the original sender whenever the update-device or full-discovery state
        /// reports a rediscovered root device.
        /// </summary>
        internal event EventHandler<RdmRootDeviceRediscoveredEventArgs> RdmRootDeviceRediscovered;
        /// <summary>
        /// Raised only for lost-device args with a valid Identifier, passing on the state's own
        /// sender.
        /// </summary>
        internal event EventHandler<RdmDeviceLostEventArgs> RdmDeviceLost;
        /// <summary>
        /// Eimfache Wiederholung von RdmPortDevice.RdmAllDev*-Events.
        /// </summary>
        /// <remarks> 
        /// Mitwirkende sind irgendwelche Discoverys-, <see cref="RdmManager"/> und <see cref="RdmModelManager"/>-Klassen.
        /// Achtung: <see cref="EventHandler{TEventArgs}"/> wird immer synchron aufgerufen. So sind viele blocking-Aktionen zu vermeiden.
        /// </remarks>
        internal event EventHandler<RdmDeviceDiscoveryEventArgs> RdmDeviceDiscoveryEvent;

        #endregion

        #region Public Methods
        /// <summary>
        /// The flag makes repeated calls do nothing; the engine is disabled and the state handlers
        /// are unhooked before the states are disposed.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;

                Disable();
                UnRegisterStates();

                // DiscoveryState-scopes needs to be disposed
                _updateParametersDiscoveryState?.Dispose();
                _updateDeviceDiscoveryState?.Dispose();
                _fullDeviceDiscoveryState?.Dispose();
            }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Set by Enable and cleared by Disable; while false, ScheduleTask drops every task.
        /// </summary>
        public bool IsEnabled { get; private set; }
        #endregion

        #region Public methods
        /// <summary>
        /// Sends the command as a broadcast task at InstantOnce priority, so it can switch the
        /// context to the scheduler-based type and start a Process loop.
        /// </summary>
        public void ScheduleCustomCommand(IRdmDeviceId target, IRdmCommand command)
        {
            ScheduleTask(new RdmBroadcastTask(target, command, _portDevice), RdmSchedulerPriority.InstantOnce);
        }

        /// <summary>
        /// Turns an instant request into a read task chosen by parameter id; if the model element
        /// id gives no fixture identifier, nothing is scheduled.
        /// </summary>
        public void ScheduleCustomCommand(IRdmInstantRequest instantRequest)
        {
            RdmIdentifier? identifier = instantRequest.RdmModelElementId.ToFixtureIdentifier();

            if (identifier.HasValue)
            {
                RdmDeviceSchedulerTaskBase task = null;

                // A SensorValue request that is not an RdmInstantSensorValueRequest leaves task
                // null, and ScheduleTask then ignores it.
                switch (instantRequest.RdmParameterId)
                {
                    case Enum.RdmParameterId.QueuedMesssage:
                        task = new RdmDeviceReadQueuedMessageTask(
                            identifier.Value, 
                            _portDevice, 
                            Enum.RdmStatusMessageType.Advisory, 
                            0);
                        
                        break;
                    case Enum.RdmParameterId.SensorValue:
                        if (instantRequest is RdmInstantSensorValueRequest sensorRequest)
                        {
                            task = new RdmDeviceReadSensorValueTask(
                                identifier.Value,
                                _portDevice,
                                sensorRequest.SensorIndex);
                        }

                        break;
                    case Enum.RdmParameterId.StatusMessages:
                        task = new RdmDeviceReadStatusMessageTask(
                            identifier.Value,
                            _portDevice,
                            Enum.RdmStatusMessageType.Advisory);
                        
                        break;
                    // Any other parameter id is read generically with the request's own id.
                    default:
                        task = new RdmDeviceReadParameterValueTask(
                            identifier.Value,
                            _portDevice,
                            instantRequest.RdmParameterId);

                        break;
                }

                ScheduleTask(task, RdmSchedulerPriority.InstantOnce);
            }
        }

        /// <summary>
        /// Calls while already enabled do nothing; otherwise it builds new states, new discovery
        /// types and a new token, and starts the context on the standard type.
        /// </summary>
        internal void Enable()
        {
            if (!IsEnabled)
            {
                // A fresh source is needed because Disable leaves the old one cancelled, and a
                // cancelled token would cancel every new Process-loop task.
                _cts = new CancellationTokenSource();

                RegisterStates();

                _schedulerBasedDiscoveryType =
                    new SchedulerBasedDiscoveryType(_updateParametersDiscoveryState, _portDevice);
                _standardDiscoveryType = new StandardDiscoveryType(_updateDeviceDiscoveryState, _portDevice);

                _context.SetDiscoveryType(_standardDiscoveryType);

                IsEnabled = true;
            }
        }

        /// <summary>
        /// The order matters: cancel, wait for the loops, clear the map, then unhook the states
        /// that the loops were driving.
        /// </summary>
        internal void Disable()
        {
            if (IsEnabled)
            {
                // Cancelling first lets the Process loops, which hold this token, end before
                // WaitAll waits on them.
                _cts.Cancel();

                // As a work-around the Tasks are waiting. WaitAll rethrows if a task was cancelled
                // before it started or ended faulted; it is logged so the shutdown below still runs.
                try
                {
                    // Waits on a snapshot of the values, since continuations remove entries while
                    // tasks finish.
                    System.Threading.Tasks.Task.WaitAll(_schedulerTasks.Values.ToArray());
                }
                catch (AggregateException ex)
                {
                    _log.Debug("Scheduler task ended cancelled or faulted while disabling the engine.", ex);
                }

                // Clearing also drops entries whose removal continuation never ran, because that
                // continuation shares the now-cancelled token.
                _schedulerTasks.Clear();

                // Unhooks and disposes the states; the next Enable creates new ones.
                UnRegisterStates();

                IsEnabled = false;
            }
        }

        /// <summary>
        /// Advances whichever discovery type the context currently holds, which depends on the last
        /// switch.
        /// </summary>
        internal void ProcessNextStep()
        {
            _context.ProcessDiscovery();
        }
        #region Scheduler

        /// <summary>
        /// Every accepted task goes to the scheduler-based type whatever its priority; only
        /// InstantOnce also switches the context and may start a Process loop.
        /// </summary>
        internal void ScheduleTask(RdmSchedulerTaskBase task, RdmSchedulerPriority priority)
        {
            if (IsEnabled && (task != null))
            {
                // Add task to scheduler-based datatype
                _schedulerBasedDiscoveryType?.ScheduleTask(task, priority);

                if (priority == RdmSchedulerPriority.InstantOnce)
                {
                    // StandardDiscovery has non sheduler-based tasks. Change discoveryType if necessary
                    if ((_context.DiscoveryType != _schedulerBasedDiscoveryType) &&
                        (_schedulerBasedDiscoveryType != null))
                    {
                        // Stop als Instant-stack task is expired
                        _schedulerBasedDiscoveryType.StopIfInstantTaskListIsEmpty = true;
                        // Offset reset bei gestopped stack
                        _schedulerBasedDiscoveryType.NotifyRoundCompletedAfterInstantTaskListIsEmpty = false;

                        // Both flags are set before the switch is queued on the port, so they are
                        // in place once the scheduler-based type becomes current.
                        _portDevice.ExecuteDelegate(() => { _context.SetDiscoveryType(_schedulerBasedDiscoveryType); });
                    }

                    // Wenn die Port-Processing-Loop nicht läuft, muss sie gestartet werden.
                    if (!_portDevice.IsCurrentlyProcessed)
                    {
                        // LongRunning asks the task scheduler for a dedicated thread for the
                        // Process loop instead of a pool thread.
                        System.Threading.Tasks.Task schedulerTask = new System.Threading.Tasks.Task(() =>
                        {
                            if (_schedulerBasedDiscoveryType != null)
                            {
                                // Inside the loop task both flags are true, unlike the switch
                                // above, which sets
                                // NotifyRoundCompletedAfterInstantTaskListIsEmpty to false.
                                _schedulerBasedDiscoveryType.StopIfInstantTaskListIsEmpty = true;
                                _schedulerBasedDiscoveryType.NotifyRoundCompletedAfterInstantTaskListIsEmpty = true;
                            }

                            _portDevice.Process(_cts.Token);
                        }, _cts.Token, TaskCreationOptions.LongRunning);

                        // Drops the finished task from _schedulerTasks by its Id; it is registered
                        // with the same token, so it does not run once the engine is cancelled.
                        schedulerTask.ContinueWith(
                            (antecedent) =>
                            {
                                _schedulerTasks.TryRemove(antecedent.Id, out System.Threading.Tasks.Task task1);
                            },
                            _cts.Token);
                        
                        // Stored before Start so that a Disable running at the same time already
                        // finds the task to wait on.
                        _schedulerTasks[schedulerTask.Id] = schedulerTask;

                        schedulerTask.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false before the first Enable, when no scheduler-based type exists.
        /// </summary>
        internal bool Contains(RdmSchedulerTaskBase task)
        {
            return (_schedulerBasedDiscoveryType != null) && _schedulerBasedDiscoveryType.Contains(task);
        }

        // Find <paramref name="taskToUpdate"/> and remove.
        internal void RemoveTask(RdmSchedulerTaskBase taskToUpdate)
        {
            // Does nothing before the first Enable; the same holds for UpdatePriority and
            // RemoveTasks.
            _schedulerBasedDiscoveryType?.RemoveTask(taskToUpdate);
        }
        
        // Find <paramref name="taskToUpdate"/> and update priority.
        internal void UpdatePriority(RdmSchedulerTaskBase taskToUpdate, RdmSchedulerPriority newPriorityValue)
        {
            _schedulerBasedDiscoveryType?.UpdatePriority(taskToUpdate, newPriorityValue);
        }

        /// <summary>
        /// Removes tasks.
        /// </summary>
        internal void RemoveTasks(List<RdmDeviceSchedulerTaskBase> tasks)
        {
            _schedulerBasedDiscoveryType?.RemoveTasks(tasks);
        }
        #endregion

        /// <summary>
        /// Wird von <see cref="RdmParameterValuesDiscoveryState"/> oder <see cref="RdmCompleteDeviceDiscoveryState"/> getriggered.
        /// </summary>
        internal void StartStandardDiscovery(bool signalDiscoveryCompletedEvent = true)
        {
            // Always switches to the stored standard type; a round-completed signal goes to the
            // port unless the caller passes false.
            _context.SetDiscoveryType(_standardDiscoveryType);

            if (signalDiscoveryCompletedEvent)
            {
                _portDevice.SignalDiscoveryRoundCompleted();
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The parameter-values state only reports lost devices and the need for full discovery;
        /// the other two states report discovery events, rediscoveries, lost devices and completed
        /// rounds.
        /// </summary>
        private void RegisterStates()
        {
            _updateParametersDiscoveryState = new RdmParameterValuesDiscoveryState(_portDevice);
            _updateParametersDiscoveryState.RdmDeviceLost += HandleRdmDeviceLost;
            _updateParametersDiscoveryState.FullDeviceDiscoveryNeeded += HandleFullDiscoveryNeeded;

            _updateDeviceDiscoveryState = new RdmUpdateDeviceDiscoveryState(_portDevice);
            _updateDeviceDiscoveryState.RdmDeviceDiscoveryEvent += HandleRdmDeviceDiscoveryEvent;
            _updateDeviceDiscoveryState.RdmRootDeviceRediscovered += HandleRdmRootDeviceRediscovered;
            _updateDeviceDiscoveryState.RdmDeviceLost += HandleRdmDeviceLost;
            _updateDeviceDiscoveryState.RdmDiscoveryCompleted += HandleRdmDiscoveryCompleted;

            _fullDeviceDiscoveryState = new RdmCompleteDeviceDiscoveryState(_portDevice);
            _fullDeviceDiscoveryState.RdmDeviceDiscoveryEvent += HandleRdmDeviceDiscoveryEvent;
            _fullDeviceDiscoveryState.RdmRootDeviceRediscovered += HandleRdmRootDeviceRediscovered;
            _fullDeviceDiscoveryState.RdmDeviceLost += HandleRdmDeviceLost;
            _fullDeviceDiscoveryState.RdmDiscoveryCompleted += HandleRdmDiscoveryCompleted;
        }

        /// <summary>
        /// The null checks let Dispose run on an engine that was never enabled.
        /// </summary>
        private void UnRegisterStates()
        {
            if (_updateParametersDiscoveryState != null)
            {
                _updateParametersDiscoveryState.RdmDeviceLost -= HandleRdmDeviceLost;
                _updateParametersDiscoveryState.FullDeviceDiscoveryNeeded -= HandleFullDiscoveryNeeded;
                _updateParametersDiscoveryState.Dispose();
            }

            if (_updateDeviceDiscoveryState != null)
            {
                _updateDeviceDiscoveryState.RdmDeviceDiscoveryEvent -= HandleRdmDeviceDiscoveryEvent;
                _updateDeviceDiscoveryState.RdmRootDeviceRediscovered -= HandleRdmRootDeviceRediscovered;
                _updateDeviceDiscoveryState.RdmDeviceLost -= HandleRdmDeviceLost;
                _updateDeviceDiscoveryState.RdmDiscoveryCompleted -= HandleRdmDiscoveryCompleted;
                _updateDeviceDiscoveryState.Dispose();
            }

            if (_fullDeviceDiscoveryState != null)
            {
                _fullDeviceDiscoveryState.RdmDeviceDiscoveryEvent -= HandleRdmDeviceDiscoveryEvent;
                _fullDeviceDiscoveryState.RdmRootDeviceRediscovered -= HandleRdmRootDeviceRediscovered;
                _fullDeviceDiscoveryState.RdmDeviceLost -= HandleRdmDeviceLost;
                _fullDeviceDiscoveryState.RdmDiscoveryCompleted -= HandleRdmDiscoveryCompleted;
                _fullDeviceDiscoveryState.Dispose();
            }
        }

        /// <summary>
        /// Toggles the type: after a scheduler-based round it goes to standard, and otherwise,
        /// including after a full-discovery StandardDiscoveryType, it goes to scheduler-based
        /// before the round is signalled.
        /// </summary>
        private void HandleRdmDiscoveryCompleted(object sender, EventArgs e)
        {
            // Wechsle DiscoveryType, falls Discovery-Rounde durchlaufen ist
            if (_context.DiscoveryType == _schedulerBasedDiscoveryType)
            {
                _context.SetDiscoveryType(_standardDiscoveryType);
            }
            else
            {
                _context.SetDiscoveryType(_schedulerBasedDiscoveryType);
            }

            _portDevice.SignalDiscoveryRoundCompleted();
        }

        private void HandleRdmRootDeviceRediscovered(object sender, RdmRootDeviceRediscoveredEventArgs e)
        {
            RdmRootDeviceRediscovered?.Invoke(sender, e);
        }

        /// <summary>
        /// Only DiscoveryCompleted events for root devices with both ids can schedule a parameter
        /// update; the event is forwarded in every case, with the engine as sender.
        /// </summary>
        private void HandleRdmDeviceDiscoveryEvent(object sender, RdmDeviceDiscoveryEventArgs e)
        {
            // Wann wird eine neue Discovery eingeplant?
            if (e.EventType == RdmDeviceDiscoveryEventType.DiscoveryCompleted)
            {
                IRdmTopologyElementId devId = e.Element.Id;

                if (devId.IsRootDevice())
                {
                    if (devId.ManufacturerId.HasValue && devId.DeviceId.HasValue)
                    {
                        var id = new RdmUniqueId(devId.ManufacturerId.Value, devId.DeviceId.Value);
                        
                        // Neue Geräte aktuell immer gleich scheduln
                        if ((e.DiscoveryType == Torverex.Devices.Rdm.Enum.DiscoveryType.CompleteDiscovery) || e.DeviceWasLost)
                        {
                            // For example, a root device found by CompleteDiscovery, or one
                            // flagged DeviceWasLost, gets its parameters queued at once; a plain
                            // update of a known device does not.
                            _updateParametersDiscoveryState.ScheduleRdmDevice(id);
                        }
                    }
                }
            }

            RdmDeviceDiscoveryEvent?.Invoke(this, e);
        }

        private void HandleFullDiscoveryNeeded(object sender, RdmIdentifier e)
        {
            // Uses a new StandardDiscoveryType on the full-discovery state instead of the stored
            // _standardDiscoveryType, which is reinstated by StartStandardDiscovery or by the
            // toggle in HandleRdmDiscoveryCompleted.
            _context.SetDiscoveryType(new StandardDiscoveryType(_fullDeviceDiscoveryState, _portDevice));
        }

        /// <summary>
        /// Null args and invalid identifiers are dropped; for a valid one, the event is raised
        /// first and then the device is removed from the parameter-values and update-device states.
        /// </summary>
        private void HandleRdmDeviceLost(object sender, RdmDeviceLostEventArgs e)
        {
            if (e != null)
            {
                if (e.Identifier.IsValid)
                {
                    RdmDeviceLost?.Invoke(sender, e);
                    _updateParametersDiscoveryState.RemoveRdmDevice(e.Identifier);
                    _updateDeviceDiscoveryState.RemoveRdmDevice(e.Identifier);
                }
            }
        }
        #endregion
    }
}
