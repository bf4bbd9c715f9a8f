/*
 * Mirrors the devices reported on each eBus interface's network as live endpoint devices attached
 * to a live bus, and keeps that mirror current. When an interface is added, its BusChanged event
 * is wired to a handler that compares the reported device infos with the endpoints already
 * connected to the bus's endpoint role, then adds endpoints for new infos and removes those no
 * longer reported. When an interface is removed, every endpoint on its master bus is disconnected
 * and removed. Bus traversal and topology reporting start on thread-pool tasks and are passed to
 * the synchronization target. A new endpoint's managed device is watched until its system device
 * appears, and that system device's endpoint bus interface is then attached to the matching bus
 * role.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Torverex.Contracts.Internal;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Interfaces.EBus.Topology;

using Timer = System.Timers.Timer;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.EBus;
using Torverex.Devices.Contracts.Internal.Interfaces;
using A;

namespace Torverex.Devices.Management
{
    /// <summary>
    /// Provides access to eBus specific interfaces regardless of whether they are live or not.
    /// </summary>
    sealed partial class EBusInterfaces: FunctionalInterfaceRepository<IEBusInterface>, IEBusInterfaceRepository
    {
        /// <summary>
        /// Cast from IDevicesManager in the constructor, so passing any other implementation throws
        /// InvalidCastException there.
        /// </summary>
        private readonly DevicesManager devicesManager;
        private readonly ISynchronizationTarget synchronizationTarget;
        private readonly ISympholightConfigurationInternal configuration;

        // The following variables are used to prevent us from entering traverse mode again before we have returned from it.
        private volatile bool isTraversing;
        /// <summary>
        /// Set when an interface is added or removed while isTraversing is true, recording the
        /// request instead of starting another task. Both flags are volatile because the event
        /// handlers, the timer and the tasks touch them from different threads.
        /// </summary>
        private volatile bool additionallyTriggered;

        private readonly Timer busTimer = new Timer();

        /// <summary>
        /// Initializes a new instance of the <see cref="EBusInterfaces" /> class.
        /// </summary>
        public EBusInterfaces(ISystemModel model, IDevicesManager liveDevices, FunctionalInterfaceProvider provider, ISynchronizationTarget synchronizationTarget, ISympholightConfigurationInternal configuration)
            : base(model, liveDevices, provider)
        {
            devicesManager = (DevicesManager)liveDevices;
            this.synchronizationTarget = synchronizationTarget;
            this.configuration = configuration;
            // Fires every 5000 ms (5 seconds), repeating, into the same handler that BusChanged
            // uses.
            busTimer.Interval = 5000;
            busTimer.AutoReset = true;
            busTimer.Elapsed += OnFunctionalLiveInterfaceBusChanged;
            busTimer.Enabled = true;

        }

protected override void Dispose(bool disposing)
{
    // Disposing the timer first stops further Elapsed ticks from being scheduled before the base
    // class tears down.
    busTimer.Dispose();
    base.Dispose(disposing);
}


        /// <summary>
        /// Subscribes to the bus changes of an added eBus interface and traverses its bus.
        /// </summary>
        protected override void OnInterfaceAdded(IEBusInterface functionalInterface)
        {
            // Paired with the unsubscription in OnInterfaceRemoved, so a removed interface no
            // longer drives endpoint updates.
            functionalInterface.BusChanged += OnFunctionalLiveInterfaceBusChanged;

            if (isTraversing)
            {
                additionallyTriggered = true;
            }
            else
            {
                // We must descend into the bus from a non-eBus thread, because otherwise received eBus messages might deadlock this thread.
                System.Threading.Tasks.Task.Run(TraverseBus);
            }
        }

        protected override void OnInterfaceRemoved(IEBusInterface functionalInterface)
        {
            functionalInterface.BusChanged -= OnFunctionalLiveInterfaceBusChanged;

            // If the removed interface's device has no master bus interface, no endpoints are
            // removed and no topology report is queued.
            ILiveBusInterface masterInterface = functionalInterface.LiveInterface.FindSoleInterface(EBusMasterBusInterface.Type);

            if (masterInterface is not null)
            {
                ILiveBus bus = masterInterface.BusConnection?.Bus;
                ILiveBusRole busEndpointRole = bus?.GetRole(EBusBus.EndpointRole);
                // Endpoints are gathered into a list first so the removal loop below does not
                // change busEndpointRole.Devices while that collection is being enumerated.
                List<ILiveEBusEndpoint> endpointsToRemove = new List<ILiveEBusEndpoint>();

                if (busEndpointRole is not null)
                {
                    foreach (ILiveBusInterface endpointInterface in busEndpointRole.Devices)
                    {
                        // The cast throws if any device on the endpoint role is not an
                        // ILiveEBusEndpoint.
                        endpointsToRemove.Add((ILiveEBusEndpoint)endpointInterface.Device);
                    }
                }
                
                for (int i = 0; i < endpointsToRemove.Count; i++)
                {
                    ILiveEBusEndpoint endpointToRemove = endpointsToRemove[i];
                    ILiveBusInterface endpointBusInterface = endpointToRemove.FindSoleInterface(EBusEndpointBusInterface.Type);

                    if (endpointBusInterface is not null)
                    {
                        if (busEndpointRole is not null)
                        {
                            busEndpointRole.Disconnect(endpointBusInterface);
                        }
                        
                        // An endpoint that has no endpoint bus interface is neither disconnected
                        // nor removed from the devices manager.
                        devicesManager.RemoveLiveDevice(endpointToRemove);
                    }
                }

                if (isTraversing)
                {
                    additionallyTriggered = true;
                }
                else
                {
                    // We must descend into the bus from a non-eBus thread, because removal of master interface also results in endpoint interface removal
                    // from said master which is situation which is non-ideal for eBus library and results in unpredictable behaviour in this class.
                    System.Threading.Tasks.Task.Run(ReportTopologyChanged);
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="IFunctionalInterface.BusChanged" /> event of an eBus live interface.
        /// </summary>
        private void OnFunctionalLiveInterfaceBusChanged(object sender, EventArgs e)
        {
            // Only senders that are IEBusInterface instances are processed; any other sender
            // leaves the bus untouched.
            IEBusInterface functionalInterface = sender as IEBusInterface;

            if (functionalInterface is not null)
            {
                IEnumerable<IEBusDeviceInfo> connectedDevices = functionalInterface.GetConnectedDevices();
                ILiveBusInterface masterInterface = functionalInterface.LiveInterface.FindSoleInterface(EBusMasterBusInterface.Type);

                if (masterInterface is not null)
                {
                    ILiveBus bus;

                    // To avoid interlock  which could occur if traversing manipulater we force new bus creation directly from this method instead - in order to avoid possible interlock from older code which used to do it in TraverseBus.
                    if (masterInterface.BusConnection is null)
                    {
                        // The bus is created on the first change seen for a master interface that
                        // has no connection and is connected to its master role; later calls reuse
                        // the existing bus.
                        bus = new LiveBus(devicesManager, EBusBus.Type);
                        bus.GetRole(EBusBus.MasterRole).Connect(masterInterface);
                    }
                    else
                    {
                        bus = masterInterface.BusConnection.Bus;
                    }

                    ILiveBusRole busEndpointRole = bus.GetRole(EBusBus.EndpointRole);
                    List<ILiveEBusEndpoint> endpointsToAdd = new List<ILiveEBusEndpoint>();
                    List<ILiveEBusEndpoint> endpointsToRemove = new List<ILiveEBusEndpoint>();
                    // A mutable copy of the reported infos: each info matched to an existing
                    // endpoint is removed, so what remains is the set to add. Example: reported
                    // {A, B, C} and connected {A, D} leaves {B, C} to add and puts D in the
                    // removal list.
                    List<IEBusDeviceInfo> newDevices = new List<IEBusDeviceInfo>(connectedDevices);

                    foreach (ILiveBusInterface oldBusInterface in busEndpointRole.Devices)
                    {
                        // Matching uses IndexOf, so it depends on the default equality of the
                        // IEBusDeviceInfo instances. Only the first match is removed, so a
                        // duplicate reported info becomes an extra new endpoint.
                        int deviceIndex = newDevices.IndexOf(((IEBusEndpoint)oldBusInterface.Device).DeviceInfo);

                        if (deviceIndex is not -1)
                        {
                            newDevices.RemoveAt(deviceIndex);
                        }
                        else
                        {
                            endpointsToRemove.Add((ILiveEBusEndpoint)oldBusInterface.Device);
                        }
                    }

                    for (int i = 0; i < newDevices.Count; i++)
                    {
                        IEBusDeviceInfo deviceInfo = newDevices[i];
                        // Types with no known endpoint type yield null and are skipped; because
                        // they never join the bus, they are looked up again on every later change.
                        ISystemDeviceType systemDeviceType = EBusEndpointTypes.FindEndpointType(deviceInfo.Type);

                        // Ignore endpoints that are unsupported by the current configuration.
                        if (systemDeviceType is not null)
                        {
                            endpointsToAdd.Add(new EBusEndpoint(devicesManager, deviceInfo, functionalInterface, systemDeviceType, configuration));
                        }
                    }

                    for (int i = 0; i < endpointsToAdd.Count; i++)
                    {
                        ILiveEBusEndpoint endpointToAdd = endpointsToAdd[i];
                        ILiveBusInterface endpointBusInterface = endpointToAdd.FindSoleInterface(EBusEndpointBusInterface.Type);

                        if (endpointBusInterface is not null)
                        {
                            // The endpoint is connected to the bus role before it is registered
                            // with the devices manager.
                            busEndpointRole.Connect(endpointBusInterface);
                            devicesManager.AddLiveDevice(endpointToAdd, endpointToAdd.SystemDeviceType);

                            IManagedLiveDevice managedDevice = devicesManager.ResolveManaged(endpointToAdd);
                            // The managed device may not have a system device yet, so this
                            // subscription links it to the bus once one is assigned.
                            managedDevice.SystemDeviceChanged += OnEBusEndpointDeviceManagedDevice_ManagedDeviceSystemDeviceChanged;
                        }
                    }

                    for (int i = 0; i < endpointsToRemove.Count; i++)
                    {
                        ILiveEBusEndpoint endpointToRemove = endpointsToRemove[i];
                        ILiveBusInterface endpointBusInterface = endpointToRemove.FindSoleInterface(EBusEndpointBusInterface.Type);

                        if (endpointBusInterface is not null)
                        {
                            busEndpointRole.Disconnect(endpointBusInterface);
                            devicesManager.RemoveLiveDevice(endpointToRemove);
                        }
                    }
                    // Topology is reported when endpoints were added or removed.
                    if (endpointsToAdd.Count > 0 || endpointsToRemove.Count > 0)
                    {
                        // We must descend into the bus from a non-eBus thread, because otherwise received eBus messages might directly interrupt execution of this thread via CallComplete
                        System.Threading.Tasks.Task.Run(ReportTopologyChanged);
                    }

                }
            }
        }

        private void OnEBusEndpointDeviceManagedDevice_ManagedDeviceSystemDeviceChanged(object sender, ValueChangedEventArgs<ISystemDevice> e)
        {
            IManagedDevice typedManagedDevice = sender as IManagedDevice;

            // Acts only on the transition from no system device to a system device; replacing one
            // system device with another is ignored.
            if (e.NewValue is not null && e.OldValue is null)
            {
                if (typedManagedDevice?.SystemDevice is not null)
                {
                    SystemDevice typedSystemDevice = typedManagedDevice.SystemDevice as SystemDevice;

                    if (typedSystemDevice is not null)
                    {
                        IBusInterface busInterface = typedSystemDevice.FindBusInterface(EBusEndpointBusInterface.Type.Name);
                        ManagedDevice endpoint = null;
                        IBus busconnection = null;
                        // Resolves the managed device of the first live bus interface whose type
                        // matches the endpoint role; if none matches, endpoint stays null.
                        for (int i = 0; i < typedManagedDevice.LiveDevice.BusInterfaces.Count; i++)
                        {
                            if (typedManagedDevice.LiveDevice.BusInterfaces[i].Type == EBusBus.EndpointRole.InterfaceType)
                            {
                                endpoint = devicesManager.Resolve(typedManagedDevice.LiveDevice.BusInterfaces[i]);
                                break;
                            }
                        }
                        int j = 0;
                        // With endpoint null, the lifted comparison against a null count is false,
                        // so the loop does not run and busconnection stays null.
                        while (j < endpoint?.SystemDevice.BusInterfaces.Count) // Check does eBus endpoint have connection to a master.
                        {
                            if (endpoint?.SystemDevice?.BusInterfaces[j]?.BusConnection?.Description?.InterfaceType == EBusBus.MasterRole.InterfaceType)
                            {
                                // Takes the bus of the first system bus interface whose connection
                                // is of the master role's interface type.
                                busconnection = endpoint?.SystemDevice?.BusInterfaces[j]?.BusConnection?.Bus;
                                break;
                            }
                            j++;
                        }
                        if (busconnection is not null)
                        {
                            IBusRole busEndpointRole = busconnection.GetRole(EBusBus.EndpointRole);

                            // Attaches the endpoint's system bus interface to the endpoint role of
                            // the same bus the master is connected to.
                            busInterface.BusConnection = busEndpointRole;

                            // The handler unsubscribes only after a successful link; if no bus was
                            // found, it stays subscribed to later system device changes.
                            typedManagedDevice.SystemDeviceChanged -= OnEBusEndpointDeviceManagedDevice_ManagedDeviceSystemDeviceChanged;
                        }
                    }
                }
            }
        }

            /// <summary>
            /// Adds all connected endpoints to the live devices manager.
            /// </summary>
            void TraverseBus()
        {
            // Started as a thread-pool task from OnInterfaceAdded; the work itself is passed to
            // synchronizationTarget.ExecuteSynchronized.
            synchronizationTarget.ExecuteSynchronized(AddEndpointsAndReportTopologyChanged);
        }

        void ReportTopologyChanged()
        {
            // Started as a thread-pool task after endpoints change or an interface is removed, and
            // also passed to synchronizationTarget.ExecuteSynchronized.
            synchronizationTarget.ExecuteSynchronized(ReportTopologyChangedSynchronized);
        }
    }
}
