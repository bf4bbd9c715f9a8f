/*
 * Runs one background worker thread per RDM port and wires the discovery components to it. Setting
 * IsConnected to true starts a thread that builds a lost-root detector, two discovery managers and
 * two discovery tasks, queues the periodic task, and then loops on the port's queue until
 * cancelled. Setting it to false cancels and joins that thread, which tears the components down as
 * it exits. Events from the detector and managers are passed on to subscribers, and a lost or
 * changed root device feeds back into tracking or an instant discovery. A context change on the
 * port restarts the worker.
 */
using System;
using System.Security;
using System.Threading;
using Torverex.Contracts.Config.Rdm;
using Torverex.Contracts.Discovery;
using Torverex.Contracts.Hardware;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Rdm.Contracts;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Logic.AsyncRunOnceTasks;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Providers;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Rdm.Utilities;
using log4net;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;

namespace Torverex.Devices.Rdm.Logic
{
    internal sealed class RdmOrchestratorDevice : IDisposable
    {
        /// <summary>
        /// _thread and _cts exist only while connected; both are null before the first connect and
        /// after each disconnect.
        /// </summary>
        private Thread _thread;
        private CancellationTokenSource _cts;
        private bool _disposed;
        private RdmDisappearedRootDetector _disappearedRootDetector;
        private RdmDiscoveryManager _discoveryManager;
        /// <summary>
        /// Kept apart from _discoveryManager so instant runs use their own manager; lost devices
        /// are removed only from _discoveryManager.
        /// </summary>
        private RdmDiscoveryManager _instantDiscoveryManager;
        private RdmDiscoveryTask _periodicDiscoveryTask;
        private RdmDiscoveryTask _instantDiscoveryTask;
        private bool _isConnected;
        private readonly RdmPortDevice _portDevice;
        private readonly ILog _logger = LogManager.GetLogger(Log4NetLoggers.Repository, nameof(RdmOrchestratorDevice));
        /// <summary>
        /// Serializes changes to IsConnected so that starting and stopping the worker never
        /// overlap.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Created once and reused across restarts; SetupTasks and TearDownTasks clear it, so
        /// queued tasks do not survive a reconnect.
        /// </summary>
        private readonly RdmSchedulerTaskManager _taskManager = new RdmSchedulerTaskManager();

        /// <summary>
        /// Subscribes to port context changes for the lifetime of this object; Dispose removes the
        /// subscription.
        /// </summary>
        public RdmOrchestratorDevice(RdmPortDevice portDevice)
        {
            if (portDevice == null)
            {
                throw new ArgumentNullException(nameof(portDevice));
            }

            _portDevice = portDevice;
            PortDevice.ContextChanged += OnContextChanged;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops the worker first through IsConnected, which waits for the thread, then
        /// unsubscribes and disposes the remaining components. Repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (disposing)
            {
                // When the worker was never started this does nothing, because the setter returns
                // on an unchanged value.
                IsConnected = false;
                PortDevice.ContextChanged -= OnContextChanged;
                _disappearedRootDetector?.Dispose();
                _periodicDiscoveryTask?.Dispose();
                _instantDiscoveryTask?.Dispose();
            }
        }

        public RdmPortDevice PortDevice
        {
            get { return _portDevice; }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            // Only a real change acts: true starts the worker, false stops it. The whole start or
            // stop, including up to 20 seconds of joining, runs inside the lock, so a concurrent
            // setter waits; the getter reads without the lock.
            set
            {
                lock (_sync)
                {
                    if (_isConnected == value)
                    {
                        return;
                    }

                    _isConnected = value;
                    PerformOrchestration(value);
                }
            }
        }

        public event EventHandler<RdmDeviceDiscoveryEventArgs> DeviceDiscoveryProgressChanged;
        public event EventHandler<RdmDeviceLostEventArgs> DeviceLost;
        public event EventHandler<RdmRootDeviceRediscoveredEventArgs> LocalRootDeviceRediscovered;
        public event EventHandler<RdmDiscoveryStateChangedEventArgs> DiscoveryStateChanged;

        /// <summary>
        /// Queued at InstantOnce priority. A request queued while disconnected is dropped when the
        /// next connect clears the task manager in SetupTasks.
        /// </summary>
        public void NewRequest(IRdmDeviceId target, IRdmCommand command)
        {
            _taskManager.EnqueueTask(new RdmGenericRequestTask(target, command, PortDevice),
                RdmSchedulerPriority.InstantOnce);
        }

        protected void OnDiscoveryStateChanged(RdmDiscoveryStateChangedEventArgs args)
        {
            DiscoveryStateChanged?.Invoke(this, args);
        }

        private void PerformOrchestration(bool isConnected)
        {
            if (isConnected)
            {
                // A fresh token source per start, because a cancelled source cannot be reset. The
                // thread name shows the port number one-based.
                _cts = new CancellationTokenSource();
                _thread = new Thread(Run)
                {
                    Name = string.Format("TORVEREX: RdmWorker Device {0} Port {1}", PortDevice.RdmControllerDevice.Guid, PortDevice.PortId + 1)
                };

                // PrepareWorker runs on the calling thread before Start, so it has finished before
                // Run begins.
                PortDevice.PrepareWorker();
                _thread.Start();
            }
            else
            {
                // Stop path: cancel the token that Run polls, wait up to 20 seconds, and abort the
                // thread if it is still running. Each listed exception is logged and the cleanup
                // below still runs; an abort aimed at the calling thread itself is reset so that
                // it does not end that thread.
                try
                {
                    _cts.Cancel();
                    if (_thread != null && !_thread.Join(20000))
                    {
                        _logger.Error("timeout while waiting for worker thread to finish");
                        _thread?.Abort();
                    }
                }
                catch (ThreadStateException ex)
                {
                    _logger.Error("worker thread is in an invalid state", ex);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    _logger.Error("invalid timeout while waiting for worker thread", ex);
                }
                catch (ObjectDisposedException ex)
                {
                    _logger.Error("cancellation of worker thread failed, already disposed", ex);
                }
                catch (SecurityException ex)
                {
                    _logger.Error("not allowed to abort worker thread", ex);
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }

                // Cleared so the next start creates a new token source and thread.
                _cts.Dispose();
                _cts = null;
                _thread = null;
            }
        }

        /// <summary>
        /// The components are built on the worker thread with its token, so they share its
        /// cancellation. The finally block clears the current task and tears everything down,
        /// whether the loop ends by cancellation or an exception escapes SetupTasks.
        /// </summary>
        private void Run()
        {
            try
            {
                var token = _cts.Token;
                SetupTasks(token);
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        PortDevice.ProcessQueue();
                    }
                    catch (OperationCanceledException)
                    {
                        if (token.IsCancellationRequested)
                        {
                            _logger.Info(_thread.Name + " cancelled");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("error in worker thread", ex);
                    }
                }
            }
            finally
            {
                PortDevice.Context.SetCurrentTask(null);
                TearDownTasks();
            }
        }

        /// <summary>
        /// Begins with TearDownTasks so that a restart never leaves an earlier set of components
        /// subscribed. Both discovery managers report to the same handlers. Only the periodic task,
        /// with interval argument 10000, is queued at EveryRound and started; the instant task,
        /// with argument 0, waits until EnqueueInstantDiscovery queues it.
        /// </summary>
        private void SetupTasks(CancellationToken token)
        {
            TearDownTasks();
            _disappearedRootDetector = new RdmDisappearedRootDetector(_taskManager, PortDevice, token);
            _disappearedRootDetector.DeviceLost += OnDeviceLost;
            _disappearedRootDetector.RootDeviceChanged += OnRootDeviceChanged;
            _discoveryManager = new RdmDiscoveryManager(PortDevice);
            _discoveryManager.DiscoveryProgressChanged += OnDeviceDiscoveryProgressChanged;
            _discoveryManager.RootDeviceRediscovered += OnRootDeviceRediscovered;
            _discoveryManager.DeviceLost += OnDeviceLost;
            _instantDiscoveryManager = new RdmDiscoveryManager(PortDevice);
            _instantDiscoveryManager.DiscoveryProgressChanged += OnDeviceDiscoveryProgressChanged;
            _instantDiscoveryManager.RootDeviceRediscovered += OnRootDeviceRediscovered;
            _instantDiscoveryManager.DeviceLost += OnDeviceLost;
            _periodicDiscoveryTask = new RdmDiscoveryTask(PortDevice.Context, token, _discoveryManager, _disappearedRootDetector, 10000u);
            _periodicDiscoveryTask.DiscoveryStarted += OnDiscoveryStarted;
            _periodicDiscoveryTask.DiscoveryFinished += OnDiscoveryFinished;
            _taskManager.EnqueueTask(_periodicDiscoveryTask, RdmSchedulerPriority.EveryRound);
            _periodicDiscoveryTask.Start();
            _instantDiscoveryTask = new RdmDiscoveryTask(PortDevice.Context, token, _instantDiscoveryManager, _disappearedRootDetector, 0u);
        }

        /// <summary>
        /// Clears the queue first so that no queued task runs against components being disposed.
        /// The fields keep their disposed instances until SetupTasks replaces them.
        /// </summary>
        private void TearDownTasks()
        {
            _taskManager.Clear();
            _instantDiscoveryTask?.Dispose();
            if (_periodicDiscoveryTask != null)
            {
                _periodicDiscoveryTask.Dispose();
                _periodicDiscoveryTask.DiscoveryStarted -= OnDiscoveryStarted;
                _periodicDiscoveryTask.DiscoveryFinished -= OnDiscoveryFinished;
            }

            if (_disappearedRootDetector != null)
            {
                _disappearedRootDetector.DeviceLost -= OnDeviceLost;
                _disappearedRootDetector.RootDeviceChanged -= OnRootDeviceChanged;
                _disappearedRootDetector.Dispose();
            }

            if (_discoveryManager != null)
            {
                _discoveryManager.DiscoveryProgressChanged -= OnDeviceDiscoveryProgressChanged;
                _discoveryManager.RootDeviceRediscovered -= OnRootDeviceRediscovered;
                _discoveryManager.DeviceLost -= OnDeviceLost;
                _discoveryManager.Dispose();
            }

            if (_instantDiscoveryManager != null)
            {
                _instantDiscoveryManager.DiscoveryProgressChanged -= OnDeviceDiscoveryProgressChanged;
                _instantDiscoveryManager.RootDeviceRediscovered -= OnRootDeviceRediscovered;
                _instantDiscoveryManager.DeviceLost -= OnDeviceLost;
                _instantDiscoveryManager.Dispose();
            }
        }

        /// <summary>
        /// Does nothing before the first SetupTasks. An ArgumentException from the enqueue is
        /// ignored so that it does not propagate out of the root-change event.
        /// </summary>
        private void EnqueueInstantDiscovery()
        {
            if (_instantDiscoveryTask == null)
            {
                return;
            }

            try
            {
                _taskManager.EnqueueTask(_instantDiscoveryTask, RdmSchedulerPriority.InstantOnce);
            }
            catch (ArgumentException)
            {
            }
        }

        private void OnDiscoveryStarted(object sender, EventArgs args)
        {
            OnDiscoveryStateChanged(new RdmDiscoveryStateChangedEventArgs(PortDevice, RdmDiscoveryState.Started));
        }

        private void OnDiscoveryFinished(object sender, EventArgs args)
        {
            OnDiscoveryStateChanged(new RdmDiscoveryStateChangedEventArgs(PortDevice, RdmDiscoveryState.Finished));
        }

        private void OnRootDeviceChanged(object sender, RdmIdentifier identifier)
        {
            EnqueueInstantDiscovery();
        }

        private void OnRootDeviceRediscovered(object sender, RdmRootDeviceRediscoveredEventArgs args)
        {
            LocalRootDeviceRediscovered?.Invoke(sender, args);
        }

        /// <summary>
        /// Ignores null args and invalid identifiers. Otherwise it passes the loss on to
        /// subscribers, tracks the identifier in the detector and removes it from the periodic
        /// discovery manager only.
        /// </summary>
        private void OnDeviceLost(object sender, RdmDeviceLostEventArgs args)
        {
            if (args == null || !args.Identifier.IsValid)
            {
                return;
            }

            DeviceLost?.Invoke(sender, args);
            _disappearedRootDetector.Track(args.Identifier);
            _discoveryManager.Remove(args.Identifier);
        }

        /// <summary>
        /// After a completed discovery of a root device whose manufacturer and device ids are both
        /// known, the device is tracked when the run was full or the device had been lost. The
        /// event is passed on in every case.
        /// </summary>
        private void OnDeviceDiscoveryProgressChanged(object sender, RdmDeviceDiscoveryEventArgs args)
        {
            if (args.EventType == RdmDeviceDiscoveryEventType.DiscoveryCompleted)
            {
                var elementId = args.Element.RdmModelElementId;
                if (elementId.TargetModelElement == RdmModelElementTarget.RootDevice && elementId.ManufacturerId.HasValue && elementId.DeviceId.HasValue)
                {
                    var uniqueId = new RdmUniqueId(elementId.ManufacturerId.Value, elementId.DeviceId.Value);
                    if (args.DiscoveryType == RdmDeviceDiscoveryType.Full || args.DeviceWasLost)
                    {
                        _disappearedRootDetector.Track(uniqueId);
                    }
                }
            }

            DeviceDiscoveryProgressChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Restarts the worker when the port context changes: the stop and start pair rebuilds all
        /// components with a new token. Ignored while disconnected.
        /// </summary>
        private void OnContextChanged(object sender, EventArgs args)
        {
            if (!IsConnected)
            {
                return;
            }

            IsConnected = false;
            IsConnected = true;
        }
    }
}
