using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.DeviceManagement;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using EmptyEventArgs = System.EventArgs;


namespace A
{
    /// <summary>
    /// private implementation of <see cref="IDevicesManager"/> interface
    /// and SystemManager internal interface
    /// </summary>
    internal sealed partial class DevicesManager : IDevicesManagerInternal, IDevicesManager
    {
        #region devices manager private declarations
        /// <summary>
        /// object to synchronize access to internal dictionaries
        /// </summary>
        private static readonly object SyncRoot = new object();
        private readonly ISystemModel _systemModel;
        private readonly ISynchronizationTarget _synchronizationTarget;
        private readonly ISympholightConfigurationInternal _sympholightConfiguration;
        private readonly List<IDeviceHandler>
            _adapters = new List<IDeviceHandler>();               // adapter list
        private readonly List<IManagedInterfaceInternal>
            _interfaces = new List<IManagedInterfaceInternal>();               // managed interfaces lists
        private readonly Dictionary<ILiveDevice, IManagedInterfaceInternal>
            _interfacesByLiveDevice = new Dictionary<ILiveDevice, IManagedInterfaceInternal>();
        private readonly Dictionary<ISystemDevice, IManagedInterfaceInternal>
            _interfacesBySystemDevice = new Dictionary<ISystemDevice, IManagedInterfaceInternal>();
        /// <summary>
        /// The controller instances live in a concurrent dictionary keyed by Identifier and are
        /// accessed without SyncRoot. Adding an instance with an existing identifier replaces the
        /// stored one.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ILiveENet2InterfaceSympholight>
           _sympholightInstances = new ConcurrentDictionary<Guid, ILiveENet2InterfaceSympholight>();
        private readonly List<IManagedDeviceInternal>
            _endpoints = new List<IManagedDeviceInternal>();               // endpoint device lists
        private readonly Dictionary<ILiveDevice, IManagedDeviceInternal>
            _endpointsByLiveDevice = new Dictionary<ILiveDevice, IManagedDeviceInternal>();
        private readonly Dictionary<ISystemDevice, IManagedDeviceInternal>
            _endpointsBySystemDevice = new Dictionary<ISystemDevice, IManagedDeviceInternal>();
        /// <summary>
        /// When this flag is set, resolve, attribute and element notifications are suppressed while
        /// CreateSystemDevice runs.
        /// </summary>
        private bool _isCreatingDevice;
        #endregion


        #region constructor/destructor
        public DevicesManager(ISystemModel model, ISynchronizationTarget synchronizationTarget, ISympholightConfigurationInternal sympholightConfiguration)
        {
            _systemModel = model;
            _synchronizationTarget = synchronizationTarget;
            _sympholightConfiguration = sympholightConfiguration;
        }
        #endregion


        #region devices manager public interface
        #region public events

        #region IDevicesManager.InterfacesChanged event
        private event System.EventHandler<ListChangedEventArgs<IManagedDevice>>
            interfacesChanged;                        // event
        /// <summary>
        /// Raised when managed interfaces are added, removed or modified.
        /// </summary>
        event System.EventHandler<ListChangedEventArgs<IManagedDevice>>
            IDevicesManager.InterfacesChanged
        {
            add => interfacesChanged += value;
            remove => interfacesChanged -= value;
        }
        #endregion


        #region IDevicesManager.EndpointDevicesChanged event
        private event System.EventHandler<ListChangedEventArgs<IManagedDevice>>
            endpointDevicesChanged;                        // event
        /// <summary>
        /// Raised when managed endpoint devices are added, removed or modified.
        /// </summary>
        event System.EventHandler<ListChangedEventArgs<IManagedDevice>>
            IDevicesManager.EndpointDevicesChanged
        {
            add => endpointDevicesChanged += value;
            remove => endpointDevicesChanged -= value;
        }
        #endregion

        #endregion


        #region public properties

        /// <summary>
        /// Number of managed interfaces
        /// </summary>
        public int InterfacesCount => _interfaces.Count;

        /// <summary>
        /// Implements <see cref="IDevicesManager.EndpointDevicesCount"/>
        /// </summary>
        public int EndpointDevicesCount => _endpoints.Count;

        #region IsMuted property
        private bool
            _isMuted = false;    // private property
        /// <summary>
        /// <see cref="IDevicesManager.IsMuted"/> property
        /// </summary>
        public bool IsMuted
        {
            private set => _isMuted = value;
            get => _isMuted;
        }
        #endregion


        #region IsMutedChanged event
        /// <summary>
        /// <see cref="IDevicesManager.IsMutedChanged"/> event
        /// </summary>
        public event System.EventHandler<bool> IsMutedChanged;
        #endregion
        #endregion


        #region SystemManager public interface


        #region public events

        #region ManagedInterfacesChanged event
        /// <summary>
        /// Raised when managed interfaces are added, removed or modified.
        /// </summary>
        public event System.EventHandler<ListChangedEventArgs<IManagedDeviceInternal>>
            ManagedInterfacesChanged;
        #endregion


        #region ManagedEndpointsChanged event
        /// <summary>
        /// Raised when managed endpoint devices are added, removed or modified.
        /// </summary>
        public event System.EventHandler<ListChangedEventArgs<IManagedDeviceInternal>>
            ManagedEndpointsChanged;
        #endregion


        #region UnknownDevicesIdentified event
        /// <summary>
        /// Raised when a set of system devices has been resolved
        /// </summary>
        public event System.EventHandler<ValueEventArgs<System.Collections.Generic.ICollection<ISystemDevice>>>
            UnknownDevicesIdentified;
        #endregion


        #region KnownDevicesReset event
        /// <summary>
        /// Raised when a set of system devices is no longer resolved
        /// </summary>
        public event System.EventHandler<ValueEventArgs<System.Collections.Generic.ICollection<ISystemDevice>>>
            KnownDevicesReset;
        #endregion


        #region LiveDeviceAdded event
        /// <summary>
        /// Raised after a live device has been added.
        /// </summary>
        public event System.EventHandler<ValueEventArgs<ILiveDevice>>
            LiveDeviceAdded;
        #endregion


        #region LiveDeviceRemoved event
        /// <summary>
        /// Raised after a live device has been removed.
        /// </summary>
        public event System.EventHandler<ValueEventArgs<ILiveDevice>>
            LiveDeviceRemoved;
        #endregion


        #region SympholightInstancesChanged event
        public event System.EventHandler
            SympholightInstancesChanged;
        #endregion

        #endregion
        #endregion


        #region device accessors

        #region IDevicesManager.GetManagedDevice()
        /// <summary>
        /// get a <see cref="IManagedDevice"/> given a <see cref="ISystemDevice"/>
        /// </summary>
        /// <param name="systemDevice">the <see cref="ISystemDevice"/></param>
        /// <returns>the corresponding <see cref="IManagedDevice"/> </returns>
        public IManagedDeviceInternal GetManagedDevice(ISystemDevice systemDevice)
        {
            lock (SyncRoot)
            {
                var result = FindManagedInterface(systemDevice);
                // Interfaces take precedence. A system device is only looked up among the
                // endpoints if no interface claims it.
                return result ?? FindManagedEndpoint(systemDevice);
            }
        }

        /// <summary>
        /// Get the address attribute accessor of a system device from the first adapter that provides one
        /// </summary>
        public Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase
            GetAddressAttributeForSystemDevice(ISystemDevice systemDevice)
        {
            // The first adapter that returns a non-null accessor wins, and null means no adapter
            // knows the device. The loop runs without SyncRoot.
            for (int i = 0; i < _adapters.Count; i++)
            {
                var accessor = _adapters[i].GetAddressAttributeForSystemDevice(systemDevice);
                if (accessor != null)
                {
                    return accessor;
                }
            }

            return null;
        }

        /// <summary>
        /// Implements <see cref="IDevicesManager.GetEmptyAddress(ISystemDevice, out object)"/>
        /// </summary>
        /// <param name="systemDevice"><see cref="ISystemDevice"/></param>
        /// <param name="emptyAddress"><see cref="object"/></param>
        /// <returns>true if successful, otherwise false</returns>
        public bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress)
        {
            for (int i = 0; i < _adapters.Count; i++)
            {
                if (_adapters[i].GetEmptyAddress(systemDevice, out emptyAddress))
                {
                    return true;
                }
            }

            emptyAddress = null;

            return false;
        }

        public bool IsAddedToTheChange(ISystemDevice busInterface)
        {
            for (int i = 0; i < _adapters.Count; i++)
            {
                // A null result means the adapter has no opinion, and the next adapter is asked.
                // If no adapter answers, the result is false.
                var wasAdded = _adapters[i].IsAddressUnset(busInterface);
                if (wasAdded is not null)
                {
                    return wasAdded.Value;
                }
            }

            return false;
        }

        IManagedDevice IDevicesManager.GetManagedDevice(ISystemDevice systemDevice) => GetManagedDevice(systemDevice);
        #endregion


        #region GetAllManagedInterfaces()
        /// <summary>
        /// Get an array of all managed interfaces
        /// </summary>
        /// <returns>array of managed interface objects.</returns>
        public IManagedInterfaceInternal[] GetAllManagedInterfaces()
        {
            IManagedInterfaceInternal[] result;
            lock (SyncRoot)
            {
                result = _interfaces.ToArray();
            }
            return result;
        }
        #endregion


        #region IDevicesManager.GetEndpointDevices()
        /// <summary>
        /// Get an array of all managed endpoint devices
        /// </summary>
        /// <returns>array of <see cref="IManagedDevice"/> objects.</returns>
        IManagedDevice[] IDevicesManager.GetEndpointDevices()
        {
            IManagedDevice[] result;
            lock (SyncRoot)
            {
                var endpointDevices = _endpoints.ToArray();
                result = endpointDevices;
            }
            return result;
        }
        #endregion


        #region IDevicesManager.GetAllDevicesInShow()
        /// <summary>
        /// Get every managed interface that has a system device in the show
        /// </summary>
        public IManagedDevice[] GetAllDevicesInShow()
        {
            IManagedDevice[] result;
            lock (SyncRoot)
            {
                var device = this._interfacesBySystemDevice.Values.ToArray();
                result = device;
            }

            return result;
        }
        #endregion


        #region IDevicesManager.GetManagedAvailableEndpointDevice()
        /// <summary>
        /// Get a managed endpoint device for the live device.
        /// </summary>
        /// <param name="liveDevice">The live device (endpoint or controller)</param>
        /// <returns>Returns the managed device for the live endpoint.</returns>
        IManagedDevice IDevicesManager.GetManagedAvailableEndpointDevice(ILiveDevice liveDevice)
            => LookupAvailableEndpoint(liveDevice);
        #endregion


        #region IDevicesManager.GetManagedEndpointDevice()
        /// <summary>
        /// Get a managed endpoint device for the live device.
        /// </summary>
        /// <param name="liveDevice">The live device (endpoint or controller)</param>
        /// <returns>Returns the managed device for the live endpoint.</returns>
        IManagedDevice IDevicesManager.GetManagedEndpointDevice(ILiveDevice liveDevice)
            => LookupEndpoint(liveDevice);
        #endregion


        #region IDevicesManager.GetConnectedController()
        /// <summary>
        /// Provides an interface to lookup the currently connected controller associated with the specified endpoint device.
        /// </summary>
        /// <param name="attachedEndpointDevice">attachedEndpointDevice</param>
        /// <returns>The currently connected controller, or null</returns>
        public IManagedDevice GetConnectedController(IManagedDevice attachedEndpointDevice) => LookupController((IManagedDeviceInternal)attachedEndpointDevice);
        #endregion


        #region IDevicesManager.GetManagedInterface()
        /// <summary>
        /// Get a managed interface for the live device.
        /// </summary>
        /// <param name="liveDevice">The live device (endpoint or controller)</param>
        /// <returns>Returns the managed device for the live endpoint.</returns>
        IManagedInterface IDevicesManager.GetManagedInterface(ILiveDevice liveDevice) => LookupInterface(liveDevice);
        #endregion


        #region MatchLiveDeviceToSystemDevice()
        /// <summary>
        /// Match the live device of a managed device to the specified system device.
        /// </summary>
        /// <param name="managedDevice">The managed device.</param>
        /// <param name="systemDevice">The system device.</param>
        /// <returns>Returns a boolean value indicating whether or not an adapter matched the devices.</returns>
        public bool MatchLiveDeviceToSystemDevice(IManagedDevice managedDevice, ISystemDevice systemDevice)
            => MatchManagedDevice((IManagedDeviceInternal)managedDevice, systemDevice);
        #endregion


        #region public device accessors

        #region public IManagedDeviceInternal[] GetAllEndpoints()
        /// <summary>
        /// Get an array of all endpoints
        /// </summary>
        /// <returns>array of managed endpoint references</returns>
        public IManagedDeviceInternal[] GetAllEndpoints()
        {
            IManagedDeviceInternal[] busInterfaces;
            lock (SyncRoot)
            {
                busInterfaces = _endpoints.ToArray();
            }
            return busInterfaces;
        }
        #endregion


        #region public IManagedDeviceInternal LookupAvailableEndpoint(ILiveDevice)
        /// <summary>
        /// Lookup the managed endpoint device for the live endpoint device.
        /// </summary>
        /// <param name="liveDevice">The live device</param>
        /// <returns>Returns the managed device for the live endpoint.</returns>
        public IManagedDeviceInternal LookupAvailableEndpoint(ILiveDevice liveDevice)
        {
            lock (SyncRoot)
            {
                if (_endpointsByLiveDevice.TryGetValue(liveDevice, out var result))
                {
                    return result;
                }

                return null;
            }
        }
        #endregion


        #region public IManagedDeviceInternal LookupEndpoint(ILiveDevice)
        /// <summary>
        /// Lookup an endpoint
        /// </summary>
        /// <param name="device">live device</param>
        /// <returns>managed endpoint</returns>
        public IManagedDeviceInternal LookupEndpoint(ILiveDevice device)
        {
            lock (SyncRoot)
            {
                // This is a linear scan of all endpoints by live-device reference, unlike
                // LookupAvailableEndpoint. It also finds endpoints that are missing from the
                // live-device map.
                foreach (var endpoint in _endpoints)
                {
                    if (endpoint.LiveDevice == device)
                    {
                        return endpoint;
                    }
                }
                return null;
            }
        }
        #endregion


        #region public IManagedDeviceInternal LookupController(IManagedDeviceInternal)
        /// <summary>
        /// Get the controller connected to the specified endpoint.
        /// </summary>
        /// <param name="endpoint">The endpoint device.</param>
        /// <returns>The controller or null if not connected.</returns>
        public IManagedDeviceInternal LookupController(IManagedDeviceInternal endpoint)
        {
            IManagedDeviceInternal controller = null;

            lock (SyncRoot)
            {
                // Only the first bus interface of the endpoint is considered. A device with an
                // empty BusInterfaces list throws here instead of returning null.
                ILiveBusInterface busInterface = endpoint.LiveDevice?.BusInterfaces[0];
                IBusInterface systemBusInterface = endpoint.SystemDevice?.BusInterfaces[0];

                if (busInterface != null)
                {
                    controller = LookupLiveController(busInterface);
                }

                // The live topology is tried first. The configured topology is only a fallback
                // when no live controller is found.
                if (controller == null && systemBusInterface != null)
                {
                    controller = LookupSystemController(systemBusInterface);
                }
            }

            return controller;
        }

        /// <summary>
        /// Get the controller connected to the specified endpoint.
        /// </summary>
        /// <param name="busInterface">The bus interface of the endpoint device.</param>
        /// <returns>The controller or null if not connected.</returns>
        private IManagedDeviceInternal LookupSystemController(IBusInterface busInterface)
        {
            IManagedDeviceInternal controller = null;

            // This helper and LookupLiveController do not lock themselves. Callers inside this
            // class hold SyncRoot. LookupLiveController is public, so outside callers must take
            // care of that themselves.
            if (busInterface?.BusConnection != null)
            {
                IBusRole controllerBusRole = null;

                var busRoles = busInterface.BusConnection.Bus.Roles;

                // A controller is resolved only on a point-to-point bus with exactly two roles,
                // where the peer is the role that is not this connection. Buses with any other
                // number of roles yield no controller.
                if (busRoles.Count == 2)
                {
                    controllerBusRole = busRoles[0] == busInterface.BusConnection ? busRoles[1] : busRoles[0];
                }

                var controllerInterface = controllerBusRole?.Devices.FirstOrDefault();

                if (controllerInterface != null)
                {
                    var controllerBusInterface = controllerInterface.BusConnection?.Devices?.FirstOrDefault();

                    // The peer must be a managed interface with a configured system device.
                    // Otherwise the result is null.
                    if (controllerBusInterface != null && _interfacesBySystemDevice.TryGetValue(controllerBusInterface.Device, out var result))
                    {
                        controller = result;
                    }
                }
            }

            return controller;
        }

        /// <summary>
        /// Get the controller connected to the specified endpoint.
        /// </summary>
        /// <param name="busInterface">The bus interface of the endpoint device.</param>
        /// <returns>The controller or null if not connected.</returns>
        public IManagedDeviceInternal LookupLiveController(ILiveBusInterface busInterface)
        {
            IManagedDeviceInternal controller = null;

            if (busInterface?.BusConnection != null)
            {
                ILiveBusRole controllerBusRole = null;

                var busRoles = busInterface.BusConnection.Bus.Roles;

                if (busRoles.Count == 2)
                {
                    controllerBusRole = busRoles[0] == busInterface.BusConnection ? busRoles[1] : busRoles[0];
                }

                var controllerInterface = controllerBusRole?.Devices.FirstOrDefault();

                if (controllerInterface != null)
                {
                    var controllerBusInterface = controllerInterface.BusConnection?.Devices?.FirstOrDefault();

                    // The lookup is by live device, so the peer must be a managed interface whose
                    // live device is known.
                    if (controllerBusInterface != null && _interfacesByLiveDevice.TryGetValue(controllerBusInterface.Device, out var result))
                    {
                        controller = result;
                    }
                }
            }

            return controller;
        }
        #endregion


        #region public IManagedInterfaceInternal LookupInterface(ILiveDevice)
        /// <summary>
        /// Lookup the managed interface device for the live device.
        /// </summary>
        /// <param name="liveDevice">The live device</param>
        /// <returns>Returns the managed device for the live endpoint.</returns>
        public IManagedInterfaceInternal LookupInterface(ILiveDevice liveDevice)
        {
            lock (SyncRoot)
            {
                if (_interfacesByLiveDevice.TryGetValue(liveDevice, out var result))
                {
                    return result;
                }

                return null;
            }
        }
        #endregion
        #endregion

        #endregion


        #region device matching

        /// <summary>
        /// Let the adapters match the live device of a managed device to a system device.
        /// </summary>
        /// <param name="managedDevice">The managed device.</param>
        /// <param name="systemDevice">The system device.</param>
        /// <returns>true if an adapter matched the devices, otherwise false</returns>
        public bool MatchManagedDevice(IManagedDeviceInternal managedDevice, ISystemDevice systemDevice)
        {
            // Null arguments, a type mismatch or a device with no live device all return false
            // before any adapter is asked.
            if (managedDevice == null || systemDevice == null)
            {
                return false;
            }

            // does the device types match
            if (managedDevice.DeviceType != systemDevice.Type)
            {
                return false;
            }

            if (managedDevice.LiveDevice == null)
            {
                return false;
            }

            lock (SyncRoot)
            {
                for (int i = 0; i < _adapters.Count; i++)
                {
                    if (_adapters[i].MatchLiveDeviceToOfflineDevice(managedDevice, systemDevice))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion


        #region Adapter manager

        /// <summary>
        /// _adapters itself is changed without SyncRoot. Adapters are expected to be registered
        /// before devices start arriving.
        /// </summary>
        public void RegisterAdapter(IDeviceHandler adapter)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException("adapter");
            }
            // Registering the same adapter twice is rejected, so an adapter never gets to handle
            // the same device twice.
            if (_adapters.Contains(adapter))
            {
                throw new ArgumentException("Adapter is already registered with DevicesManager.");
            }

            // The adapter receives the manager's own collections rather than copies and mutates
            // them directly. Callers must hold SyncRoot while it does so, which is why every
            // adapter call here runs under the lock.
            adapter.Setup(_interfaces, _interfacesByLiveDevice, _interfacesBySystemDevice, _endpoints, _endpointsByLiveDevice, _endpointsBySystemDevice);
            _adapters.Add(adapter);
        }

        #endregion


        #region muting

        /// <summary>
        /// Implements <see cref="IDevicesManager.SetMuted(bool)"/>
        /// </summary>
        /// <param name="mute">The mute value</param>
        public void SetMuted(bool mute)
        {
            // The flag is set before the interfaces are updated, so the event reports a state that
            // is already applied. Only interfaces whose live device is an ILiveInterface are
            // muted. The list is enumerated without SyncRoot.
            IsMuted = mute;

            foreach (var interfaceDevice in _interfaces)
            {
                var managedInterface = ((IManagedDevice)interfaceDevice).LiveDevice as ILiveInterface;

                if (managedInterface != null)
                {
                    managedInterface.IsMuted = mute;
                }
            }

            IsMutedChanged?.Invoke(this, mute);
        }
        #endregion


        #region device management methods (hooks)

        #region AddLiveDevice()
        /// <summary>
        /// Add a live device and notify the listeners about the resulting changes of the managed devices
        /// </summary>
        /// <param name="liveDevice">live device</param>
        /// <param name="type">system device type</param>        
        public void AddLiveDevice(ILiveDevice liveDevice, ISystemDeviceType type)
        {
            if (liveDevice == null)
            {
                return;
            }
            List<IManagedDeviceInternal> list = new List<IManagedDeviceInternal>();
            List<IManagedDeviceInternal> list2 = new List<IManagedDeviceInternal>();
            List<IManagedDeviceInternal> list3 = new List<IManagedDeviceInternal>();
            List<IManagedDeviceInternal> list4 = new List<IManagedDeviceInternal>();
            ISystemDevice systemDevice = null;
            lock (SyncRoot)
            {
                for (int i = 0; i < _adapters.Count; i++)
                {
                    // The first adapter that returns true handles the device and stops the loop,
                    // so the order of registration decides which adapter wins. The four lists
                    // collect interfaces added, interfaces modified, endpoints added and endpoints
                    // modified, in that order, as the events below show.
                    if (_adapters[i].AddLiveDevice(liveDevice, type, list, list2, list3, list4, out systemDevice))
                    {
                        break;
                    }
                }
            }
            if (systemDevice != null)
            {
                // The system device is assigned on the synchronization target and outside
                // SyncRoot. Doing it under the lock could deadlock if the target thread needs the
                // lock itself.
                _synchronizationTarget.ExecuteSynchronized(() => liveDevice.AssignSystemDevice(systemDevice));
            }

            // Events are raised only after the lock is released. This lets handlers call back into
            // the lookups without blocking, and empty lists raise nothing.
            if (list.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this,
                            new ListChangedEventArgs<IManagedDeviceInternal>(null, list, ListAction.Add));

                interfacesChanged?.Invoke(this,
                            new ListChangedEventArgs<IManagedDevice>(null, list.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Add));
            }

            if (list2.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this,
                            new ListChangedEventArgs<IManagedDeviceInternal>(null, list2, ListAction.Modify));

                interfacesChanged?.Invoke(this,
                            new ListChangedEventArgs<IManagedDevice>(null, list2.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Modify));
            }

            if (list3.Count > 0)
            {
                ManagedEndpointsChanged?.Invoke(this,
                            new ListChangedEventArgs<IManagedDeviceInternal>(null, list3, ListAction.Add));

                endpointDevicesChanged?.Invoke(this,
                          new ListChangedEventArgs<IManagedDevice>(null, list3.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Add));
            }

            if (list4.Count > 0)
            {
                ManagedEndpointsChanged?.Invoke(this,
                            new ListChangedEventArgs<IManagedDeviceInternal>(null, list4, ListAction.Modify));

                endpointDevicesChanged?.Invoke(this,
                          new ListChangedEventArgs<IManagedDevice>(null, list4.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Modify));
            }

            LiveDeviceAdded?.Invoke(this,
                        new ValueEventArgs<ILiveDevice>(liveDevice));
            UpdateAutomaticNodeReplacement();
        }
        #endregion


        IManagedInterface[] IDevicesManager.GetInterfaces()
        {
            IManagedInterface[] result;
            lock (SyncRoot)
            {
                var managedInterfaces = _interfaces.ToArray();
                result = managedInterfaces;
            }
            return result;
        }

        #region RemoveLiveDevice()
        /// <summary>
        /// Remove a live device and notify the listeners about the resulting changes of the managed devices
        /// </summary>
        /// <param name="liveDevice">live device</param>        
        public void RemoveLiveDevice(ILiveDevice liveDevice)
        {
            if (liveDevice == null)
            {
                return;
            }
            List<IManagedDeviceInternal> list = new List<IManagedDeviceInternal>();
            List<IManagedDeviceInternal> list2 = new List<IManagedDeviceInternal>();
            List<IManagedDeviceInternal> list3 = new List<IManagedDeviceInternal>();
            List<IManagedDeviceInternal> list4 = new List<IManagedDeviceInternal>();
            ILiveInterface liveInterface = liveDevice as ILiveInterface;
            // Endpoints are disconnected from the interface before the adapters update the maps,
            // and outside the lock.
            liveInterface?.DisconnectEndpoints();
            lock (SyncRoot)
            {
                for (int i = 0; i < _adapters.Count; i++)
                {
                    if (_adapters[i].RemoveLiveDevice(liveDevice, list, list2, list3, list4))
                    {
                        break;
                    }
                }
            }
            // Here replacement runs before the change events, while in AddLiveDevice it runs after
            // them. Listeners of the remove events may therefore see a replacement pairing that
            // was already made.
            UpdateAutomaticNodeReplacement();
            if (list.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(list, null, ListAction.Remove));
                interfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(list.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), null, ListAction.Remove));
            }
            if (list2.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this,
                                       new ListChangedEventArgs<IManagedDeviceInternal>(null, list2, ListAction.Modify));
                interfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(null, list2.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Modify));
            }
            if (list3.Count > 0)
            {
                ManagedEndpointsChanged?.Invoke(this,
                                       new ListChangedEventArgs<IManagedDeviceInternal>(list3, null, ListAction.Remove));
                endpointDevicesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(list3.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), null, ListAction.Remove));
            }
            if (list4.Count > 0)
            {
                ManagedEndpointsChanged?.Invoke(this,
                                       new ListChangedEventArgs<IManagedDeviceInternal>(null, list4, ListAction.Modify));
                endpointDevicesChanged?.Invoke(this,
                                       new ListChangedEventArgs<IManagedDevice>(null, list4.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Modify));
            }
            LiveDeviceRemoved?.Invoke(this,
                        new ValueEventArgs<ILiveDevice>(liveDevice));
        }
        #endregion


        #region public methods for sympholight

        #region public void AddSympholightInstance(ILiveENet2InterfaceSympholight instance)
        /// <summary>
        /// Add a sympholight instance
        /// </summary>
        /// <param name="instance">instance to add</param>
        public void AddSympholightInstance(ILiveENet2InterfaceSympholight instance)
        {
            // A null instance throws NullReferenceException before the event fires. The event is
            // raised on every call, even when the instance was already present.
            _sympholightInstances[instance.Identifier] = instance;
            SympholightInstancesChanged?.Invoke(this, EmptyEventArgs.Empty);
        }
        #endregion


        #region public void RemoveSympholightInstance(ILiveENet2InterfaceSympholight instance)
        /// <summary>
        /// Remove a sympholight instance from the list
        /// </summary>
        /// <param name="instance">instance to remove</param>
        public void RemoveSympholightInstance(ILiveENet2InterfaceSympholight instance)
        {
            // The event fires even if the identifier was not present.
            _sympholightInstances.TryRemove(instance.Identifier, out _);
            SympholightInstancesChanged?.Invoke(this, EmptyEventArgs.Empty);
        }
        #endregion


        #region public ILiveENet2InterfaceSympholight[] GetSympholightInstances()
        /// <summary>
        /// Return the sympholight instance array
        /// </summary>
        /// <returns>the instance array</returns>
        public ILiveENet2InterfaceSympholight[] GetSympholightInstances()
        {
            return _sympholightInstances.Values.ToArray();
        }
        #endregion
        #endregion


        #region internal notification methods called by objects that participate in SystemDevice<-->LiveDevice matching (EndpointModel, BundleModel)

        /// <summary>
        /// Signal from model that a set of systemDevices has been resolved.  Give the adapters a chance
        /// to update the managed devices.
        /// </summary>
        /// <param name="systemDevices">Collection of ISystemDevices which have been fully resolved.</param>
        public void OnSystemDevicesResolved(ICollection<ISystemDevice> systemDevices)
        {
            //
            // do nothing while a system device is being created or without system devices
            //
            if (_isCreatingDevice || systemDevices == null)
            {
                return;
            }
            var list = new List<IManagedDeviceInternal>();

            var list2 = new List<IManagedDeviceInternal>();
            var list3 = new List<IManagedDeviceInternal>();
            var list4 = new List<IManagedDeviceInternal>();
            lock (SyncRoot)
            {
                // Every system device in the set is offered to the adapters in turn, and the first
                // one that accepts a device stops the search for that device.
                foreach (var systemDevice in systemDevices)
                {
                    for (int i = 0; i < _adapters.Count; i++)
                    {
                        if (_adapters[i].AddSystemDevice(systemDevice, list, list2, list3, list4))
                        {
                            break;
                        }
                    }
                }
            }

            if (list.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(null, list, ListAction.Add));

                interfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(null, list.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Add));
            }

            if (list2.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(null, list2, ListAction.Modify));

                interfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(null, list2.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Modify));
            }

            if (list3.Count > 0)
            {
                ManagedEndpointsChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(null, list3, ListAction.Add));

                endpointDevicesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(null, list3.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Add));
            }

            if (list4.Count > 0)
            {
                ManagedEndpointsChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(null, list4, ListAction.Modify));

                endpointDevicesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(null, list4.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Modify));
            }

            // UnknownDevicesIdentified fires for any non-empty set, even when no adapter changed a
            // managed device.
            if (systemDevices.Count > 0)
            {
                UnknownDevicesIdentified?.Invoke(this,
                                        new ValueEventArgs<ICollection<ISystemDevice>>(systemDevices));
            }
        }

        void IDevicesManagerInternal.AddVirtualLiveDevice(ILiveDevice liveDevice, ISystemDevice systemDevice)
        {
            OnLiveDeviceResolved(liveDevice, systemDevice);
        }

        /// <summary>
        /// Signal from model that a liveDevice has been resolved.  Give the adapters a chance to update the managed devices.
        /// </summary>
        /// <param name="liveDevice">liveDevice that has been resolved</param>
        /// <param name="systemDevice">the new systemDevice</param>
        internal void OnLiveDeviceResolved(ILiveDevice liveDevice, ISystemDevice systemDevice)
        {
            var list = new List<IManagedDeviceInternal>();

            var list2 = new List<IManagedDeviceInternal>();
            var list3 = new List<IManagedDeviceInternal>();
            var list4 = new List<IManagedDeviceInternal>();
            lock (SyncRoot)
            {
                for (int i = 0; i < _adapters.Count; i++)
                {
                    if (_adapters[i].AddVirtualLiveDevice(liveDevice, systemDevice, list, list2, list3, list4))
                    {
                        break;
                    }
                }
            }
            // Replacement runs before the events, as in RemoveLiveDevice.
            UpdateAutomaticNodeReplacement();

            if (list.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(null, list, ListAction.Add));

                interfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(null, list.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Add));
            }
            if (list2.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(null, list2, ListAction.Modify));

                interfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(null, list2.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Modify));
            }
            if (list3.Count > 0)
            {
                ManagedEndpointsChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(null, list3, ListAction.Add));

                endpointDevicesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(null, list3.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Add));
            }
            if (list4.Count > 0)
            {
                ManagedEndpointsChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(null, list4, ListAction.Modify));

                endpointDevicesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(null, list4.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Modify));
            }
        }

        /// <summary>
        /// Signal from model that a set of systemDevices are no longer resolved.  Give the adapters a chance
        /// to update the managed devices.
        /// </summary>
        /// <param name="vector">Collection of ISystemDevices that are no longer fully resolved.</param>
        public void OnSystemDevicesUnresolved(ICollection<ISystemDevice> vector)
        {
            //
            // do nothing if we do not have a systemDeviceVector
            //
            if (vector == null)
            {
                return;
            }
            var list = new List<IManagedDeviceInternal>();

            var list2 = new List<IManagedDeviceInternal>();
            var list3 = new List<IManagedDeviceInternal>();
            var list4 = new List<IManagedDeviceInternal>();
            lock (SyncRoot)
            {
                foreach (var item in vector)
                {
                    for (int i = 0; i < _adapters.Count; i++)
                    {
                        if (_adapters[i].RemoveSystemDevice(item, list, list2, list3, list4))
                        {
                            break;
                        }
                    }
                }
            }

            if (list.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(list, null, ListAction.Remove));

                interfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(list.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), null, ListAction.Remove));
            }

            if (list2.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(null, list2, ListAction.Modify));

                interfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(null, list2.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Modify));
            }

            if (list3.Count > 0)
            {
                ManagedEndpointsChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(list3, null, ListAction.Remove));

                endpointDevicesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(list3.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), null, ListAction.Remove));
            }

            if (list4.Count > 0)
            {
                ManagedEndpointsChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(null, list4, ListAction.Modify));

                endpointDevicesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(null, list4.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Modify));
            }

            // KnownDevicesReset fires for any non-empty set, even when no adapter changed a
            // managed device.
            if (vector.Count > 0)
            {
                KnownDevicesReset?.Invoke(this,
                                        new ValueEventArgs<ICollection<ISystemDevice>>(vector));
            }
        }

        /// <summary>
        /// Remove the system device of a managed device from its live device and from the model
        /// </summary>
        /// <param name="device">managed device to remove</param>
        public void RemoveDevice(IManagedDeviceInternal device)
        {
            device.LiveDevice?.RemoveSystemDevice();
            // Unlike LiveDevice, SystemDevice is used here without a null check, so the device
            // must have a system device.
            device.SystemDevice.Model.Delete(device.SystemDevice);
        }

        /// <summary>
        /// Create a new system device for a managed device and assign it to the device's live device.
        /// </summary>
        /// <param name="device">the managed device</param>
        /// <param name="domain">the domain of the new system device</param>
        public void CreateSystemDevice(IManagedDeviceInternal device, Guid domain)
        {
            // Raising this flag makes OnSystemDevicesResolved, OnAttributeValueChanged and
            // OnElementAdded return early while the model reacts to the new device. It is reset
            // once the new device has been created and assigned, whether or not that succeeded.
            _isCreatingDevice = true;
            ISystemDevice systemDevice;
            try
            {
                systemDevice = _systemModel.Create(device.DeviceType, domain);
                systemDevice.Name = device.DisplayName;
                device.LiveDevice.AssignSystemDevice(systemDevice);
                ((ManagedDevice)device).SystemDevice = systemDevice;
            }
            finally
            {
                _isCreatingDevice = false;
            }
            // The device counts as an interface only if it is a IManagedInterfaceInternal and is already in the
            // interface list. Every other device goes to the endpoint map. Dictionary.Add throws
            // if the new system device is already a key in that map.
            var info = device as IManagedInterfaceInternal;
            bool isInterface;
            lock (SyncRoot)
            {
                isInterface = info != null && _interfaces.Contains(info);
                if (isInterface)
                    _interfacesBySystemDevice.Add(systemDevice, info);
                else
                    _endpointsBySystemDevice.Add(systemDevice, device);
            }
            if (isInterface)
            {
                ManagedInterfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDeviceInternal>(null, new[] { device }, ListAction.Modify));
                interfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, new[] { device }, ListAction.Modify));
            }
            else
            {
                ManagedEndpointsChanged?.Invoke(this, new ListChangedEventArgs<IManagedDeviceInternal>(null, new[] { device }, ListAction.Modify));
                endpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, new[] { device }, ListAction.Modify));
            }

            UpdateAutomaticNodeReplacement();
        }
        #endregion


        #region internal notification methods (for config event handler methods (AttributeValueChanged, OnElementAdded, OnElementDeleted))

        /// <summary>
        /// Method called when an attribute changes
        /// </summary>
        /// <param name="accessor">attributeAccessor</param>
        public void OnAttributeValueChanged(Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase accessor)
        {
            if (_isCreatingDevice)
            {
                return;
            }
            // Only attributes owned by a bus interface matter for matching. Every other change is
            // ignored.
            if (!(accessor.Owner is IBusInterface))
            {
                return;
            }
            lock (SyncRoot)
            {
                for (int i = 0; i < _adapters.Count; i++)
                {
                    // No events are raised here. Any adapter changes caused by an attribute change
                    // are not announced by this method.
                    if (_adapters[i].HandleAddressChanging(accessor))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Method called when an element is added
        /// </summary>
        /// <param name="accessor">attributeAccessor</param>
        public void OnElementAdded(Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase accessor)
        {
            // Ignore elements added while a system device is being created.
            if (_isCreatingDevice)
            {
                return;
            }
            if (!(accessor.Owner is IBusInterface))
            {
                return;
            }

            var list = new List<IManagedDeviceInternal>();

            var list2 = new List<IManagedDeviceInternal>();
            var list3 = new List<IManagedDeviceInternal>();
            var list4 = new List<IManagedDeviceInternal>();
            var list5 = new List<IManagedDeviceInternal>();
            var list6 = new List<IManagedDeviceInternal>();
            lock (SyncRoot)
            {
                for (int i = 0; i < _adapters.Count; i++)
                {
                    // The six lists are, in order: interfaces added, interfaces modified,
                    // interfaces removed, endpoints added, endpoints modified and endpoints
                    // removed. This matches the events raised below, where removals are announced
                    // before modifications.
                    if (_adapters[i].HandleAddressChanged(accessor, list, list2, list3, list4, list5, list6))
                    {
                        break;
                    }
                }
            }
            if (list.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(null, list, ListAction.Add));

                interfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(null, list.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Add));
            }
            if (list3.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(list3, null, ListAction.Remove));

                interfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(list3.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), null, ListAction.Remove));
            }
            if (list2.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(null, list2, ListAction.Modify));

                interfacesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(null, list2.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Modify));
            }
            if (list4.Count > 0)
            {
                ManagedEndpointsChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(null, list4, ListAction.Add));

                endpointDevicesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(null, list4.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Add));
            }
            if (list6.Count > 0)
            {
                ManagedEndpointsChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(list6, null, ListAction.Remove));

                endpointDevicesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(list6.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), null, ListAction.Remove));
            }
            if (list5.Count > 0)
            {
                ManagedEndpointsChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDeviceInternal>(null, list5, ListAction.Modify));

                endpointDevicesChanged?.Invoke(this,
                                        new ListChangedEventArgs<IManagedDevice>(null, list5.ConvertAll<IManagedDevice>((IManagedDeviceInternal x) => x), ListAction.Modify));
            }
        }
        #endregion


        #region private methods

        /// <summary>
        /// Given <see cref="ISystemDevice"/> object return the managed interface.
        /// </summary>
        /// <param name="systemDevice"><see cref="ISystemDevice"/></param>
        /// <returns>if found the corresponding managed interface, otherwise null</returns>
        private IManagedInterfaceInternal FindManagedInterface(ISystemDevice systemDevice)
        {
            // A missing key leaves the result null. A null systemDevice makes TryGetValue throw
            // ArgumentNullException.
            _interfacesBySystemDevice.TryGetValue(systemDevice, out var result);
            return result;
        }

        /// <summary>
        /// Given <see cref="ISystemDevice"/> object return the managed endpoint device.
        /// </summary>
        /// <param name="systemDevice"><see cref="ISystemDevice"/></param>
        /// <returns>if found the corresponding managed endpoint device, otherwise null</returns>
        private IManagedDeviceInternal FindManagedEndpoint(ISystemDevice systemDevice)
        {
            _endpointsBySystemDevice.TryGetValue(systemDevice, out var result);
            return result;
        }

        /// <summary>
        /// When automatic node replacement is enabled, match the only system device of a device type that has no
        /// live device with the only live interface of that type that is not part of the show.
        /// </summary>
        private void UpdateAutomaticNodeReplacement()
        {
            // We don't want to create plug-and-play nodes unless the user has explicitly enabled it
            if (!_sympholightConfiguration.IsAutomaticNodeReplacementEnabled)
            {
                return;
            }

            //
            // keep track of system device that might need to be converted to a live device
            //
            var converterDevices = new Dictionary<ISystemDeviceType, IManagedInterfaceInternal>();
            // This map keys live interfaces outside the show by device type, with the same rule: a
            // second interface of the same type sets the entry to null, which marks the type as
            // ambiguous.
            var nonConvertDevices = new Dictionary<ISystemDeviceType, IManagedInterfaceInternal>();

            // The loop works on a snapshot taken under the lock, so the scan itself does not hold
            // SyncRoot.
            foreach (IManagedInterfaceInternal managedInterface in this.GetAllManagedInterfaces())
            {
                var deviceType = managedInterface.DeviceType;
                if (managedInterface.LiveDevice == null)
                {
                    ISystemDevice systemDevice = managedInterface.SystemDevice;
                    // Configured interfaces that the adapters report as added to the change are
                    // left out, so they are never offered for replacement.
                    if (systemDevice != null && !this.IsAddedToTheChange(systemDevice))
                    {
                        IManagedInterfaceInternal existing;
                        if (!converterDevices.TryGetValue(deviceType, out existing))
                        {
                            converterDevices.Add(deviceType, managedInterface);
                        }
                        else
                        {
                            // A second candidate of the same type clears the entry instead of
                            // replacing it. Null means "more than one", so the type is skipped
                            // below rather than paired with an arbitrary device.
                            converterDevices[deviceType] = null;
                        }
                    }
                }
                else if (!managedInterface.IsShowElement)
                {
                    IManagedInterfaceInternal existing;
                    if (!nonConvertDevices.TryGetValue(deviceType, out existing))
                    {
                        nonConvertDevices.Add(deviceType, managedInterface);
                    }
                    else
                    {
                        nonConvertDevices[deviceType] = null;
                    }
                }
            }
            // The pairing runs on the synchronization target, and only where both maps hold a
            // non-null entry for the same device type. So a configured device is paired with
            // replacement hardware only when there is exactly one unmatched configured interface
            // of that type and exactly one live interface of that type outside the show. With two
            // candidates on either side the entry is null and nothing is assigned.
            _synchronizationTarget.ExecuteSynchronized(delegate ()
            {
                foreach (KeyValuePair<ISystemDeviceType, IManagedInterfaceInternal> keyValuePair in converterDevices)
                {
                    if (keyValuePair.Value != null)
                    {
                        IManagedInterfaceInternal liveInterface;
                        if (nonConvertDevices.TryGetValue(keyValuePair.Key, out liveInterface) && liveInterface != null)
                        {
                            this.MatchManagedDevice(liveInterface, keyValuePair.Value.SystemDevice);
                        }
                    }
                }
            });
        }
        #endregion
        #endregion
        #endregion
    }
}
