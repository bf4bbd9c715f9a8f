/*
 * Tracks SymplTrace controllers found by mDNS discovery of the _symplTraceTcp service and
 * registers each as a live device with the devices manager. While the repository is enabled,
 * discovery events create controllers or update known ones, keyed by instance ID. A timer fires
 * every five seconds and removes controllers that fail CheckAlive. Disabling or disposing stops
 * the timer and discovery and removes every tracked controller. The lock guards only the
 * dictionary, and device-manager calls and disposal run on snapshots outside it.
 */
namespace Torverex.Devices.Interfaces.SymplTrace
{
    using Torverex.Devices.Contracts.Internal.DeviceManagement;
    using Torverex.Devices.Interfaces.Protocols.MDns;
    using Torverex.Devices.Interfaces.SymplTrace.Topology;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public sealed class SymplTraceRepository : IDisposable
    {
        /// <summary>
        /// Guards _controllers, which is touched by discovery events, timer callbacks and the
        /// IsEnabled setter, possibly on different threads.
        /// </summary>
        private readonly object _synchronizationRoot = new object();
        private readonly Dictionary<string, LiveSymplTraceController> _controllers = new Dictionary<string, LiveSymplTraceController>();

        private readonly ILog _log = LogManager.GetLogger("Torverex.SymplTrace", "SymplTraceRepository");

        private readonly ServiceDiscovery _serviceDiscovery;
        private readonly IDevicesManager _devicesManager;

        private readonly Timer _scheduler;

        private bool _disposed;
        private bool _enabled;

        public SymplTraceRepository(ServiceDiscovery serviceDiscovery, IDevicesManager devicesManager)
        {
            this._serviceDiscovery = serviceDiscovery;
            this._devicesManager = devicesManager;

            this._scheduler = new Timer(this.Scheduler_Callback);
            // The timer runs from construction with a 5000 ms period; until discovery adds
            // controllers, each callback finds an empty dictionary and does nothing.
            this._scheduler.Change(0, 5000);

            this._serviceDiscovery.ServiceDiscovered += this.ServiceDiscovery_ServiceDiscovered;
        }

        private void ServiceDiscovery_ServiceDiscovered(object sender, MDnsServiceFoundEventArgs e)
        {
            // Services of any other mDNS type are ignored.
            if (e.Protocol != "_symplTraceTcp")
            {
                // ignore
                return;
            }

            lock (this._synchronizationRoot)
            {
                if (this._enabled)
                {
                    // Strips the service suffix to get the key; for example,
                    // "abc._symplTraceTcp.local." becomes "abc".
                    var id = e.ID.Replace("._symplTraceTcp.local.", string.Empty);
                    LiveSymplTraceController controller;
                    // When a known ID is rediscovered, the controller's address and name are
                    // refreshed instead of a duplicate being added, which Dictionary.Add would
                    // reject.
                    if (this._controllers.TryGetValue(id, out controller))
                    {
                        controller.UpdateFromDiscovery(e.DeviceAddress, e.DeviceName);
                    }
                    else
                    {
                        this._log.Info(string.Format("Discovered new SymplTrace master device {0} ({1}@{2})", e.DeviceName, id, e.DeviceAddress));
                        controller = new LiveSymplTraceController(this._devicesManager, SymplTraceDeviceTypes.SymplTraceController, id, e.DeviceAddress, e.DeviceName);
                        this._controllers.Add(id, controller);

                        this._devicesManager.AddLiveDevice(controller, controller.SystemDeviceType);
                    }
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    this.IsEnabled = false;
                    this._scheduler.Dispose();
                }
            }

            // _disposed is set on every call, so a second Dispose does nothing.
            this._disposed = true;
        }

        public bool IsEnabled
        {
            get
            {
                return this._enabled;
            }

            set
            {
                // Setting the current value again is a no-op, so discovery is never started or
                // stopped twice.
                if (value != this._enabled)
                {
                    this._enabled = value;

                    if (value)
                    {
                        this._scheduler.Change(0, 5000);
                        this._serviceDiscovery.StartDiscoveringService("_symplTraceTcp");
                    }
                    else
                    {
                        // Due time and period of -1 stop the timer without disposing it, so
                        // re-enabling can restart it.
                        this._scheduler.Change(-1, -1);
                        this._serviceDiscovery.StopDiscoveringService("_symplTraceTcp");

                        List<LiveSymplTraceController> controllers;
                        lock (this._synchronizationRoot)
                        {
                            // The controllers are copied and cleared under the lock; removal from
                            // the devices manager and disposal then happen outside it.
                            controllers = new List<LiveSymplTraceController>(this._controllers.Values);
                            this._controllers.Clear();
                        }

                        foreach (var controller in controllers)
                        {
                            this._devicesManager.RemoveLiveDevice(controller);
                            controller.Dispose();
                        }
                    }
                }
            }
        }

        private void Scheduler_Callback(object state)
        {
            List<LiveSymplTraceController> controllers;
            lock (this._synchronizationRoot)
            {
                // The snapshot lets CheckAlive run without holding the lock, so discovery is not
                // blocked during the checks.
                controllers = new List<LiveSymplTraceController>(this._controllers.Values);
            }

            for (var i = 0; i < controllers.Count; ++i)
            {
                var controller = controllers[i];
                if (!controller.CheckAlive())
                {
                    this._log.Warn("Considering symplTrace master device " + controller.Name + " under " + controller.Identifier + " to be gone");
                    lock (this._synchronizationRoot)
                    {
                        // Removal by Identifier does nothing if the entry is already gone, for
                        // example after a concurrent disable cleared the dictionary.
                        this._controllers.Remove(controller.Identifier);
                    }

                    this._devicesManager.RemoveLiveDevice(controller);
                    controller.Dispose();
                }
            }
        }
    }
}
