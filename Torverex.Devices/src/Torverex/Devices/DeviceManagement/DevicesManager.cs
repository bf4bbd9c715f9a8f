/*
 * Keeps the registry that pairs live hardware devices with devices in the show's system model,
 * split into interfaces and endpoint devices, and republishes every change as events. Public entry
 * points react to live devices appearing or vanishing, system devices being started or deleted,
 * connection attributes changing, and explicit connect or disconnect requests. Most of them
 * collect change lists while holding the static _lock, hand the actual matching to the registered
 * IDeviceMatcher objects in order until one reports success, and then raise the resulting events
 * after the lock is released. The matchers receive this manager's own collections in
 * AddDeviceMatcher, so both sides work on the same lists and maps. After several of these changes,
 * ReplaceNodesAutomatically may pair a lone offline show interface with a lone unassigned live
 * interface of the same type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using A;

namespace Torverex.Devices.DeviceManagement
{
    /// <summary>
    /// Implements both the internal and the public manager interface. The public interface sees
    /// IManagedDevice events and arrays, while callers of the concrete type get the ManagedDevice
    /// and ManagedInterface forms.
    /// </summary>
    internal sealed class DevicesManager : IDevicesManagerInternal, IDevicesManager
    {
        #region Private Members

        /// <summary>
        /// Static, so one lock object guards the collections of every DevicesManager instance in
        /// the process, not just this one. Matchers are called while it is held.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Used only by ConnectDevices to create a new system device.
        /// </summary>
        private readonly ISystemModel _model;
        /// <summary>
        /// Live-to-system assignment in AddLiveDevice and the matching pass of
        /// ReplaceNodesAutomatically both run through this target's ExecuteSynchronized.
        /// </summary>
        private readonly ISynchronizationTarget _target;
        /// <summary>
        /// Read only for IsAutomaticNodeReplacementEnabled.
        /// </summary>
        private readonly ISympholightConfigurationInternal _config;
        /// <summary>
        /// Consulted in insertion order. In every loop the first matcher that reports success or
        /// returns a value ends the search, so an earlier matcher shadows later ones for the same
        /// device.
        /// </summary>
        private readonly List<IDeviceMatcher> _deviceMatchers = new List<IDeviceMatcher>();
        /// <summary>
        /// This list and the five collections that follow it, apart from _sympholightInstances, are
        /// passed by reference to each matcher in AddDeviceMatcher. This class itself writes to
        /// them only in ConnectDevices, which adds to the two maps keyed by system device.
        /// </summary>
        private readonly List<ManagedInterface> _managedInterfaces = new List<ManagedInterface>();
        /// <summary>
        /// Interfaces keyed by live device. GetManagedInterface and the live GetConnectedController
        /// overload resolve through it.
        /// </summary>
        private readonly Dictionary<ILiveDevice, ManagedInterface> _liveMgiByLiveDevice = new Dictionary<ILiveDevice, ManagedInterface>();
        /// <summary>
        /// Interfaces keyed by system device. Its values are what GetAllDevicesInShow returns, and
        /// the system GetConnectedController overload resolves a controller only through this map.
        /// </summary>
        private readonly Dictionary<ISystemDevice, ManagedInterface> _smgiBySystemDevice = new Dictionary<ISystemDevice, ManagedInterface>();
        /// <summary>
        /// Kept apart from _lock: a ConcurrentDictionary keyed by instance Identifier, so adding,
        /// removing and snapshotting work without the lock.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ILiveENet2InterfaceSympholight> _sympholightInstances = new ConcurrentDictionary<Guid, ILiveENet2InterfaceSympholight>();
        private readonly List<ManagedDevice> _managedDevices = new List<ManagedDevice>();
        /// <summary>
        /// Endpoint devices keyed by live device. GetManagedAvailableEndpointDevice reads this map,
        /// whereas GetManagedEndpointDevice scans _managedDevices instead.
        /// </summary>
        private readonly Dictionary<ILiveDevice, ManagedDevice> _liveMdiByLiveDevice = new Dictionary<ILiveDevice, ManagedDevice>();
        /// <summary>
        /// Endpoint devices keyed by system device, used as the fallback lookup in GetManagedDevice
        /// after the interface map.
        /// </summary>
        private readonly Dictionary<ISystemDevice, ManagedDevice> _smdiBySystemDevice = new Dictionary<ISystemDevice, ManagedDevice>();
        /// <summary>
        /// Read by OnDevicesStarted and both connection attribute handlers. Model_DevicesDeleted
        /// does not check it and runs even while it is set.
        /// </summary>
        private bool _ignoreSystemModelEvents;

        #endregion Private Members

        #region Constructors

        public DevicesManager(ISystemModel model, ISynchronizationTarget target, ISympholightConfigurationInternal config)
        {
            // Only stores the dependencies. Until AddDeviceMatcher is called there are no
            // matchers, so lookups come back empty, null or false.
            _model = model;
            _target = target;
            _config = config;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Private backing events for the explicit IDevicesManager events below. Every change
        /// notification raises the concrete ManagedDevice event first and then the matching
        /// IManagedDevice one.
        /// </summary>
        private event EventHandler<ListChangedEventArgs<IManagedDevice>> InterfacesChanged;

        private event EventHandler<ListChangedEventArgs<IManagedDevice>> EndpointDevicesChanged;

        event EventHandler<ListChangedEventArgs<IManagedDevice>> IDevicesManager.InterfacesChanged
        {
            add { InterfacesChanged += value; }
            remove { InterfacesChanged -= value; }
        }

        event EventHandler<ListChangedEventArgs<IManagedDevice>> IDevicesManager.EndpointDevicesChanged
        {
            add { EndpointDevicesChanged += value; }
            remove { EndpointDevicesChanged -= value; }
        }

        /// <summary>
        /// Raised by SetMuted with the new value, even when it equals the old one.
        /// </summary>
        public event EventHandler<bool> IsMutedChanged;

        public event EventHandler<ListChangedEventArgs<ManagedDevice>> ManagedInterfacesChanged;

        public event EventHandler<ListChangedEventArgs<ManagedDevice>> ManagedEndpointDevicesChanged;

        /// <summary>
        /// SystemDevicesAdded and SystemDevicesRemoved carry the caller's collection object itself,
        /// and fire only when that collection is non-empty.
        /// </summary>
        public event EventHandler<ValueEventArgs<ICollection<ISystemDevice>>> SystemDevicesAdded;

        public event EventHandler<ValueEventArgs<ICollection<ISystemDevice>>> SystemDevicesRemoved;

        public event EventHandler<ValueEventArgs<ILiveDevice>> LiveDeviceAdded;

        public event EventHandler<ValueEventArgs<ILiveDevice>> LiveDeviceRemoved;

        /// <summary>
        /// Raised on every add or remove call without describing the change. Listeners call
        /// GetSympholightInstances to get the current set.
        /// </summary>
        public event EventHandler SympholightInstancesChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Both counts read Count without _lock, so the value can be stale while another thread is
        /// inside a matcher.
        /// </summary>
        public int InterfacesCount
        {
            get { return _managedInterfaces.Count; }
        }

        public int EndpointDevicesCount
        {
            get { return _managedDevices.Count; }
        }

        /// <summary>
        /// SetMuted applies this value only to interfaces present at the time of the call.
        /// </summary>
        public bool IsMuted { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Interfaces take precedence: the interface map is searched first, and the endpoint map
        /// only if it has no entry. Both lookups use Dictionary.TryGetValue, which throws
        /// ArgumentNullException for a null key, so systemDevice must not be null.
        /// </summary>
        public ManagedDevice GetManagedDevice(ISystemDevice systemDevice)
        {
            ManagedDevice triggerMgd;

            lock (_lock)
                triggerMgd = TryGetManagedInterface(systemDevice) ?? TryGetManagedDevice(systemDevice);

            return triggerMgd;
        }

        /// <summary>
        /// Returns the first non-null accessor from the matchers in order, or null if none has one.
        /// This method, GetEmptyAddress and CheckCanAddManagedDevice run without _lock.
        /// </summary>
        public IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice)
        {
            for (int i = 0; i < _deviceMatchers.Count; i++)
            {
                var address = _deviceMatchers[i].GetAddressAttributeAccessor(systemDevice);
                if (address != null)
                    return address;
            }

            return null;
        }

        /// <summary>
        /// emptyAddress is whatever the first succeeding matcher wrote. When no matcher succeeds,
        /// it is set to null and the result is false.
        /// </summary>
        public bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress)
        {
            for (int i = 0; i < _deviceMatchers.Count; i++)
            {
                if (_deviceMatchers[i].TryGetEmptyAddress(systemDevice, out emptyAddress))
                    return true;
            }

            emptyAddress = null;
            return false;
        }

        /// <summary>
        /// A matcher returning null abstains, and the first definite true or false decides. If no
        /// matcher decides, the answer is false. ReplaceNodesAutomatically counts an interface as
        /// offline only when this returns false.
        /// </summary>
        public bool CheckCanAddManagedDevice(ISystemDevice systemDevice)
        {
            for (int i = 0; i < _deviceMatchers.Count; ++i)
            {
                var ret = _deviceMatchers[i].IsMatchingToManagedDevice(systemDevice);
                if (ret.HasValue)
                    return ret.Value;
            }

            return false;
        }

        IManagedDevice IDevicesManager.GetManagedDevice(ISystemDevice systemDevice)
        {
            return GetManagedDevice(systemDevice);
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while the matchers
        /// change the underlying list.
        /// </summary>
        public ManagedInterface[] GetInterfaces()
        {
            ManagedInterface[] ret;
            lock (_lock)
                ret = _managedInterfaces.ToArray();

            return ret;
        }

        IManagedDevice[] IDevicesManager.GetEndpointDevices()
        {
            IManagedDevice[] ret;
            lock (_lock)
                ret = _managedDevices.ToArray();

            return ret;
        }

        /// <summary>
        /// Contains only interfaces that have an entry in the system-device interface map. Endpoint
        /// devices in _smdiBySystemDevice are not part of the result.
        /// </summary>
        public IManagedDevice[] GetAllDevicesInShow()
        {
            IManagedDevice[] ret;
            lock (_lock)
                ret = _smgiBySystemDevice.Values.ToArray();

            return ret;
        }

        IManagedDevice IDevicesManager.GetManagedAvailableEndpointDevice(ILiveDevice liveDevice)
        {
            return GetManagedAvailableEndpointDevice(liveDevice);
        }

        IManagedDevice IDevicesManager.GetManagedEndpointDevice(ILiveDevice liveDevice)
        {
            return GetManagedEndpointDevice(liveDevice);
        }

        /// <summary>
        /// Throws InvalidCastException if the argument is an IManagedDevice that is not a
        /// ManagedDevice.
        /// </summary>
        public IManagedDevice GetConnectedController(IManagedDevice attachedEndpointDevice)
        {
            return GetConnectedController((ManagedDevice)attachedEndpointDevice);
        }

        IManagedInterface IDevicesManager.GetManagedInterface(ILiveDevice endpointDevice)
        {
            return GetManagedInterface(endpointDevice);
        }

        /// <summary>
        /// Same cast rule as GetConnectedController; all checks and matching happen in TryL2M.
        /// </summary>
        public bool MatchLiveDeviceToSystemDevice(IManagedDevice managedDevice, ISystemDevice systemDevice)
        {
            return TryL2M((ManagedDevice)managedDevice, systemDevice);
        }

        public ManagedDevice[] GetEndpointDevices()
        {
            ManagedDevice[] ret;
            lock (_lock)
                ret = _managedDevices.ToArray();

            return ret;
        }

        /// <summary>
        /// Returns null when the live device has no endpoint entry in the map. A null liveDevice
        /// throws, because Dictionary keys cannot be null.
        /// </summary>
        public ManagedDevice GetManagedAvailableEndpointDevice(ILiveDevice liveDevice)
        {
            lock (_lock)
            {
                ManagedDevice mmd;
                return _liveMdiByLiveDevice.TryGetValue(liveDevice, out mmd) ? mmd : null;
            }
        }

        /// <summary>
        /// Scans the endpoint list in order, comparing LiveDevice by reference, and returns the
        /// first hit or null. Returning from inside the lock block still releases the lock.
        /// </summary>
        public ManagedDevice GetManagedEndpointDevice(ILiveDevice liveDevice)
        {
            lock (_lock)
            {
                foreach (var managedDevice in _managedDevices)
                    if (managedDevice.LiveDevice == liveDevice)
                        return managedDevice;
            }
            return null;
        }

        /// <summary>
        /// Prefers the live side: the first bus interface of the live device decides when it
        /// exists, and the system device's first bus interface is used otherwise. If both
        /// LiveDevice and SystemDevice are null, the system overload receives null and returns
        /// null.
        /// </summary>
        public ManagedDevice GetConnectedController(ManagedDevice attachedEndpointDevice)
        {
            ManagedDevice mdi;

            lock (_lock)
            {
                var liveBdi = attachedEndpointDevice.LiveDevice?.BusInterfaces[0];
                var systemBdi = attachedEndpointDevice.SystemDevice?.BusInterfaces[0];

                if (liveBdi != null)
                    mdi = GetConnectedController(liveBdi);
                else
                    mdi = GetConnectedController(systemBdi);
            }

            return mdi;
        }

        /// <summary>
        /// Walks from the bus interface to its connection, then to the bus, the other role, that
        /// role's first device, the first bus interface on that device's connection, and finally
        /// its device. The result is accepted only if it is a known interface in
        /// _smgiBySystemDevice. This overload takes no lock itself; its caller above holds _lock.
        /// </summary>
        private ManagedDevice GetConnectedController(IBusInterface systemBdi)
        {
            ManagedDevice mdi = null;

            // if passed parameter is null, screw it...
            var busConnection = systemBdi?.BusConnection;
            if (busConnection != null)
            {
                // check if we're connected to a bus
                IBusRole counterpartRole = null;
                var roles = busConnection.Bus.Roles;
                // Only a bus with exactly two roles has a counterpart, and any other role count
                // gives null. The counterpart is the role that is not this interface's own
                // connection: if that connection is the first role, the second one is picked, and
                // otherwise the first.
                if (roles.Count == 2)
                    counterpartRole = roles[0] == systemBdi.BusConnection ? roles[1] : roles[0];

                // get the first device on the bus
                var systemController = counterpartRole?.Devices.FirstOrDefault();
                // Only the first device on the counterpart role is considered; any others are
                // ignored.
                if (systemController != null)
                {
                    // there is a connection
                    using (var counterpartIEnum = systemController.BusConnection?.Devices?.GetEnumerator())
                    {
                        if (counterpartIEnum != null)
                        {
                            // Advances once so that Current is the first bus interface on the
                            // controller's connection. A null Current leaves the result null.
                            counterpartIEnum.MoveNext();
                            var counterpartBusInterface = counterpartIEnum.Current;
                            if (counterpartBusInterface != null)
                            {
                                var counterpartDevice = counterpartBusInterface.Device;
                                ManagedInterface trigDev;
                                // Only interfaces are returned. A counterpart that is an endpoint
                                // device or is unknown yields null.
                                if (_smgiBySystemDevice.TryGetValue(counterpartDevice, out trigDev))
                                    mdi = trigDev;
                            }
                        }
                    }
                }
            }

            return mdi;
        }

        /// <summary>
        /// Same walk as the system overload, but over live bus objects and resolved through
        /// _liveMgiByLiveDevice. It takes no lock itself.
        /// </summary>
        public ManagedDevice GetConnectedController(ILiveBusInterface liveBdi)
        {
            ManagedDevice mdi = null;

            // if passed parameter is null, screw it...
            var busConnection = liveBdi?.BusConnection;
            if (busConnection != null)
            {
                // check if we're connected to a bus
                ILiveBusRole counterpartBusRole = null;
                var roles = busConnection.Bus.Roles;
                // Same two-role rule as in the system overload.
                if (roles.Count == 2)
                    counterpartBusRole = roles[0] == liveBdi.BusConnection ? roles[1] : roles[0];

                // get the first device on the bus
                var liveController = counterpartBusRole?.Devices.FirstOrDefault();
                if (liveController != null)
                {
                    // there is a connection
                    using (var counterpartIEnum = liveController.BusConnection?.Devices?.GetEnumerator())
                    {
                        if (counterpartIEnum != null)
                        {
                            counterpartIEnum.MoveNext();
                            var counterpartBusInterface = counterpartIEnum.Current;
                            if (counterpartBusInterface != null)
                            {
                                var counterpartDevice = counterpartBusInterface.Device;
                                ManagedInterface trigDev;
                                if (_liveMgiByLiveDevice.TryGetValue(counterpartDevice, out trigDev))
                                    mdi = trigDev;
                            }
                        }
                    }
                }
            }

            return mdi;
        }

        /// <summary>
        /// Returns null when the live device is not an interface known to the map.
        /// </summary>
        public ManagedInterface GetManagedInterface(ILiveDevice liveDevice)
        {
            lock (_lock)
            {
                ManagedInterface mmi;
                return _liveMgiByLiveDevice.TryGetValue(liveDevice, out mmi) ? mmi : null;
            }
        }

        /// <summary>
        /// Cheap rejections come first and run outside the lock: a null argument, differing device
        /// types, or a managed device without a live device all return false without asking any
        /// matcher. Otherwise the first matcher that succeeds ends the search. No event is raised
        /// here, even on success.
        /// </summary>
        public bool TryL2M(ManagedDevice managedDevice, ISystemDevice systemDevice)
        {
            if (managedDevice == null || systemDevice == null)
                return false;

            if (managedDevice.DeviceType != systemDevice.Type)
                return false;

            if (managedDevice.LiveDevice == null)
                return false;

            lock (_lock)
            {
                for (int i = 0; i < _deviceMatchers.Count; i++)
                {
                    if (_deviceMatchers[i].TryMatchToSystemDevice(managedDevice, systemDevice))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Called when the configuration knows of a new device type,
        /// so that a handler for this type can be created / integrated into the new device type.
        /// </summary>
        /// <param name="deviceMatcher">The matcher to match/create devices of this new type.</param>
        public void AddDeviceMatcher(IDeviceMatcher deviceMatcher)
        {
            // Rejects null, and rejects duplicates as judged by List.Contains, which uses the
            // matcher's equality.
            if (deviceMatcher == null)
                throw new ArgumentNullException(nameof(deviceMatcher));
            if (_deviceMatchers.Contains(deviceMatcher))
                throw new ArgumentException(@"deviceMatcher is already known.");

            // Init runs before the matcher joins the list, so the matcher is never consulted
            // before it has the collections. The collections are passed as references, not copies,
            // and neither step takes _lock.
            deviceMatcher.Init(_managedInterfaces, _liveMgiByLiveDevice, _smgiBySystemDevice, _managedDevices, _liveMdiByLiveDevice, _smdiBySystemDevice);
            _deviceMatchers.Add(deviceMatcher);
        }

        /// <summary>
        /// Sets a value indicating whether current and future Sympholight outputs are muted or not.
        /// </summary>
        public void SetMuted(bool mute)
        {
            // set muting for all managed interfaces
            IsMuted = mute;
            // Endpoint devices, and interfaces whose live device is not an ILiveInterface, are
            // left unchanged. The list is enumerated without _lock.
            foreach (var managedDevice in _managedInterfaces)
                if ((managedDevice.LiveDevice as ILiveInterface) is ILiveInterface liveInterface)
                    liveInterface.IsMuted = mute;

            IsMutedChanged?.Invoke(this, mute);
        }

        /// <summary>
        /// Called when a new device becomes available.
        /// </summary>
        /// <param name="liveDevice">The value of <paramref name="liveDevice" /> should never be <see langword="null" />.</param>
        /// <param name="type">The value of <paramref name="type" /> should never be <see langword="null" />.</param>
        public void AddLiveDevice(ILiveDevice liveDevice, ISystemDeviceType type)
        {
            // A null live device is ignored without raising any event.
            if (liveDevice == null)
                return;

            // Four output lists filled by the matcher that accepts the device. They decide which
            // events fire below.
            var addedManagedInterfaces = new List<ManagedDevice>();
            var updatedManagedInterfaces = new List<ManagedDevice>();
            var addedManagedDevices = new List<ManagedDevice>();
            var updatedManagedDevices = new List<ManagedDevice>();

            ISystemDevice systemDevice = null;

            lock (_lock)
            {
                // Every matcher gets the same output lists, and the loop stops at the first one
                // that returns true. systemDevice keeps whatever the last matcher called wrote to
                // its out parameter.
                for (int i = 0; i < _deviceMatchers.Count; i++)
                {
                    if (_deviceMatchers[i].TryAddLiveDevice(liveDevice, type, addedManagedInterfaces, updatedManagedInterfaces, addedManagedDevices, updatedManagedDevices, out systemDevice))
                        break;
                }
            }

            // Binding to the system device happens only when a matcher produced one. It runs
            // through the synchronization target after the lock has been released.
            if (systemDevice != null)
                _target.ExecuteSynchronized(() => liveDevice.AssignSystemDevice(systemDevice));

            // Events fire in a fixed order: added interfaces, updated interfaces, added endpoint
            // devices, then updated endpoint devices. Each non-empty list produces two events, the
            // second carrying a converted copy as IManagedDevice. Empty lists raise nothing.
            if (addedManagedInterfaces.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, addedManagedInterfaces, ListAction.Add));
                InterfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, addedManagedInterfaces.ConvertAll<IManagedDevice>(x => x), ListAction.Add));
            }
            if (updatedManagedInterfaces.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, updatedManagedInterfaces, ListAction.Replace));
                InterfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, updatedManagedInterfaces.ConvertAll<IManagedDevice>(x => x), ListAction.Replace));
            }
            if (addedManagedDevices.Count > 0)
            {
                ManagedEndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, addedManagedDevices, ListAction.Add));
                EndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, addedManagedDevices.ConvertAll<IManagedDevice>(x => x), ListAction.Add));
            }
            if (updatedManagedDevices.Count > 0)
            {
                ManagedEndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, updatedManagedDevices, ListAction.Replace));
                EndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, updatedManagedDevices.ConvertAll<IManagedDevice>(x => x), ListAction.Replace));
            }

            // LiveDeviceAdded fires even when no matcher accepted the device. Automatic
            // replacement runs last, after all handlers have seen the new device.
            LiveDeviceAdded?.Invoke(this, new ValueEventArgs<ILiveDevice>(liveDevice));
            ReplaceNodesAutomatically();
        }

        IManagedInterface[] IDevicesManager.GetInterfaces()
        {
            IManagedInterface[] ret;
            lock (_lock)
                ret = _managedInterfaces.ToArray();

            return ret;
        }

        /// <summary>
        /// Removes a device from the DevicesManager. Triggers all corresponding events.
        /// </summary>
        /// <param name="liveDevice">Device to remove. Implicitely removes all endpoint devices attached to this controller</param>
        public void RemoveLiveDevice(ILiveDevice liveDevice)
        {
            if (liveDevice == null)
                return;

            // Remove events below carry their list in the first argument of ListChangedEventArgs,
            // while Replace events carry it in the second.
            var emptyManagedInterfaces = new List<ManagedDevice>();
            var replacedManagedInterfaces = new List<ManagedDevice>();
            var emptyManagedDevices = new List<ManagedDevice>();
            var updatedManagedDevices = new List<ManagedDevice>();

            (liveDevice as ILiveInterface)?.DisconnectEndpoints();

            // Endpoints of an interface are disconnected before the matchers run and outside the
            // lock. For a device that is not an ILiveInterface, the cast yields null and nothing
            // happens.
            lock (_lock)
            {
                for (int i = 0; i < _deviceMatchers.Count; i++)
                {
                    if (_deviceMatchers[i].TryRemoveLiveDevice(liveDevice, emptyManagedInterfaces, replacedManagedInterfaces, emptyManagedDevices, updatedManagedDevices))
                        break;
                }
            }

            // Unlike in AddLiveDevice, automatic replacement runs before the change events. An
            // interface left without a live device may therefore already be rematched when
            // listeners learn of the removal.
            ReplaceNodesAutomatically();

            if (emptyManagedInterfaces.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(emptyManagedInterfaces, null, ListAction.Remove));
                InterfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(emptyManagedInterfaces.ConvertAll<IManagedDevice>(x => x), null, ListAction.Remove));
            }
            if (replacedManagedInterfaces.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, replacedManagedInterfaces, ListAction.Replace));
                InterfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, replacedManagedInterfaces.ConvertAll<IManagedDevice>(x => x), ListAction.Replace));
            }
            if (emptyManagedDevices.Count > 0)
            {
                ManagedEndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(emptyManagedDevices, null, ListAction.Remove));
                EndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(emptyManagedDevices.ConvertAll<IManagedDevice>(x => x), null, ListAction.Remove));
            }
            if (updatedManagedDevices.Count > 0)
            {
                ManagedEndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, updatedManagedDevices, ListAction.Replace));
                EndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, updatedManagedDevices.ConvertAll<IManagedDevice>(x => x), ListAction.Replace));
            }

            // LiveDeviceRemoved is raised last, whether or not any matcher handled the device.
            LiveDeviceRemoved?.Invoke(this, new ValueEventArgs<ILiveDevice>(liveDevice));
        }

        #region Sympholight live instances

        /// <summary>
        /// An instance whose Identifier is already present replaces the stored one, and the change
        /// event fires either way. A null instance throws NullReferenceException when Identifier is
        /// read.
        /// </summary>
        public void AddSympholightInstance(ILiveENet2InterfaceSympholight instance)
        {
            _sympholightInstances[instance.Identifier] = instance;
            SympholightInstancesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removal is by Identifier alone, so it drops whichever instance currently holds that key.
        /// The event fires even if nothing was removed.
        /// </summary>
        public void RemoveSympholightInstance(ILiveENet2InterfaceSympholight instance)
        {
            _sympholightInstances.TryRemove(instance.Identifier, out _);
            SympholightInstancesChanged?.Invoke(this, EventArgs.Empty);
        }

        public ILiveENet2InterfaceSympholight[] GetSympholightInstances()
        {
            // Returns a snapshot of the values at the time of the call, in no defined order.
            return _sympholightInstances.Values.ToArray();
        }

        #endregion

        /// <summary>
        /// Called when system devices were added or moved into a current show, from which LiveDevices may be reconnected
        /// </summary>
        /// <param name="systemDevices"></param>
        public void OnDevicesStarted(ICollection<ISystemDevice> systemDevices)
        {
            // Skipped while ConnectDevices is creating a device. A null collection is ignored.
            if (_ignoreSystemModelEvents || systemDevices == null)
                return;

            var addedManagedInterfaces = new List<ManagedDevice>();
            var updatedManagedInterfaces = new List<ManagedDevice>();
            var addedManagedDevices = new List<ManagedDevice>();
            var updatedManagedDevices = new List<ManagedDevice>();

            lock (_lock)
            {
                // Each system device is offered to the matchers on its own, and all results
                // accumulate in the shared lists. The first matcher accepting a device ends the
                // search for that device only.
                foreach (var systemDevice in systemDevices)
                {
                    for (int i = 0; i < _deviceMatchers.Count; i++)
                    {
                        if (_deviceMatchers[i].TryAddTaggedSystemDevice(systemDevice, addedManagedInterfaces, updatedManagedInterfaces, addedManagedDevices, updatedManagedDevices))
                            break;
                    }
                }
            }

            if (addedManagedInterfaces.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, addedManagedInterfaces, ListAction.Add));
                InterfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, addedManagedInterfaces.ConvertAll<IManagedDevice>(x => x), ListAction.Add));
            }
            if (updatedManagedInterfaces.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, updatedManagedInterfaces, ListAction.Replace));
                InterfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, updatedManagedInterfaces.ConvertAll<IManagedDevice>(x => x), ListAction.Replace));
            }
            if (addedManagedDevices.Count > 0)
            {
                ManagedEndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, addedManagedDevices, ListAction.Add));
                EndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, addedManagedDevices.ConvertAll<IManagedDevice>(x => x), ListAction.Add));
            }
            if (updatedManagedDevices.Count > 0)
            {
                ManagedEndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, updatedManagedDevices, ListAction.Replace));
                EndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, updatedManagedDevices.ConvertAll<IManagedDevice>(x => x), ListAction.Replace));
            }

            // Fires for any non-empty input, even when no matcher accepted any of the devices.
            if (systemDevices.Count > 0)
                SystemDevicesAdded?.Invoke(this, new ValueEventArgs<ICollection<ISystemDevice>>(systemDevices));
        }

        void IDevicesManagerInternal.ReviveSystemDevice(ILiveDevice liveDevice, ISystemDevice systemDevice)
        {
            ReviveSystemDevice(liveDevice, systemDevice);
        }

        /// <summary>
        /// Hands a live and system pair to the matchers with no null checks and no
        /// _ignoreSystemModelEvents gate. It then runs automatic replacement before raising the
        /// four change events. Neither LiveDeviceAdded nor SystemDevicesAdded is raised here.
        /// </summary>
        internal void ReviveSystemDevice(ILiveDevice liveDevice, ISystemDevice systemDevice)
        {
            var addedManagedInterfaces = new List<ManagedDevice>();
            var updatedManagedInterfaces = new List<ManagedDevice>();
            var addedManagedDevices = new List<ManagedDevice>();
            var updatedManagedDevices = new List<ManagedDevice>();

            lock (_lock)
            {
                for (int i = 0; i < _deviceMatchers.Count; i++)
                {
                    if (_deviceMatchers[i].TryReviveSystemDevice(liveDevice, systemDevice, addedManagedInterfaces, updatedManagedInterfaces, addedManagedDevices, updatedManagedDevices))
                        break;
                }
            }

            ReplaceNodesAutomatically();

            if (addedManagedInterfaces.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, addedManagedInterfaces, ListAction.Add));
                InterfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, addedManagedInterfaces.ConvertAll<IManagedDevice>(x => x), ListAction.Add));
            }
            if (updatedManagedInterfaces.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, updatedManagedInterfaces, ListAction.Replace));
                InterfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, updatedManagedInterfaces.ConvertAll<IManagedDevice>(x => x), ListAction.Replace));
            }
            if (addedManagedDevices.Count > 0)
            {
                ManagedEndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, addedManagedDevices, ListAction.Add));
                EndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, addedManagedDevices.ConvertAll<IManagedDevice>(x => x), ListAction.Add));
            }
            if (updatedManagedDevices.Count > 0)
            {
                ManagedEndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, updatedManagedDevices, ListAction.Replace));
                EndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, updatedManagedDevices.ConvertAll<IManagedDevice>(x => x), ListAction.Replace));
            }
        }

        /// <summary>
        /// Called when system devices were removed from current patch
        /// </summary>
        /// <param name="deletedSystemDevices"></param>
        public void Model_DevicesDeleted(ICollection<ISystemDevice> deletedSystemDevices)
        {
            // A null collection is ignored. No automatic replacement runs after deletion.
            if (deletedSystemDevices == null)
                return;

            var emptyManagedInterfaces = new List<ManagedDevice>();
            var replacedManagedInterfaces = new List<ManagedDevice>();
            var emptyManagedDevices = new List<ManagedDevice>();
            var updatedManagedDevices = new List<ManagedDevice>();

            // let each device matcher cleanup devices pointing to system devices, that were deleted.
            lock (_lock)
            {
                // Each deleted device is offered to the matchers in turn, and the first matcher
                // accepting it stops the search for that device.
                foreach (var tagSysDev in deletedSystemDevices)
                {
                    for (int i = 0; i < _deviceMatchers.Count; i++)
                    {
                        if (_deviceMatchers[i].TryRemoveTaggedSystemDevice(tagSysDev, emptyManagedInterfaces, replacedManagedInterfaces, emptyManagedDevices, updatedManagedDevices))
                            break;
                    }
                }
            }

            if (emptyManagedInterfaces.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(emptyManagedInterfaces, null, ListAction.Remove));
                InterfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(emptyManagedInterfaces.ConvertAll<IManagedDevice>(x => x), null, ListAction.Remove));
            }
            if (replacedManagedInterfaces.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, replacedManagedInterfaces, ListAction.Replace));
                InterfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, replacedManagedInterfaces.ConvertAll<IManagedDevice>(x => x), ListAction.Replace));
            }
            if (emptyManagedDevices.Count > 0)
            {
                ManagedEndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(emptyManagedDevices, null, ListAction.Remove));
                EndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(emptyManagedDevices.ConvertAll<IManagedDevice>(x => x), null, ListAction.Remove));
            }
            if (updatedManagedDevices.Count > 0)
            {
                ManagedEndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, updatedManagedDevices, ListAction.Replace));
                EndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, updatedManagedDevices.ConvertAll<IManagedDevice>(x => x), ListAction.Replace));
            }

            // Fires for any non-empty input, even when no managed entry pointed at the deleted
            // devices.
            if (deletedSystemDevices.Count > 0)
                SystemDevicesRemoved?.Invoke(this, new ValueEventArgs<ICollection<ISystemDevice>>(deletedSystemDevices));
        }

        /// <summary>
        /// Unassigns the SystemDevice from its LiveDevice and deletes it from the model
        /// </summary>
        public void DisconnectDevices(ManagedDevice managedDevice)
        {
            // SystemDevice must be non-null because it is dereferenced to reach its model, while a
            // missing live device is skipped. The live side is unassigned before the model
            // deletion. No lock is taken and no event is raised directly here.
            ManagedDevice mdi = managedDevice;
            mdi.LiveDevice?.RemoveSystemDevice();
            mdi.SystemDevice.Model.Delete(mdi.SystemDevice);
        }

        /// <summary>
        /// Assign new SystemDevice to a LiveDevice
        /// </summary>
        public void ConnectDevices(ManagedDevice managedDevice, Guid placedNodeId)
        {
            // While this flag is set, OnDevicesStarted and the connection attribute handlers
            // return early. This keeps them from also matching the system device being created
            // here. The flag is reset even if a call in this block throws.
            _ignoreSystemModelEvents = true;
            ISystemDevice systemDevice;
            try
            {
                // The new system device gets the managed device's type at the given placed node
                // and is named after its display name before the live device is bound to it.
                // LiveDevice must be non-null, since it is dereferenced without a check.
                systemDevice = _model.Create(managedDevice.DeviceType, placedNodeId);
                systemDevice.Name = managedDevice.DisplayName;
                managedDevice.LiveDevice.AssignSystemDevice(systemDevice);
                ((Devices.DeviceManagement.ManagedDevice)managedDevice).SystemDevice = systemDevice;
            }
            finally
            {
                _ignoreSystemModelEvents = false;
            }

            // The target map is chosen by membership, not only by type: a ManagedInterface that is
            // not in _managedInterfaces is filed as an endpoint device. Dictionary.Add throws
            // ArgumentException if the new system device is already a key.
            bool isInterface;
            lock (_lock)
            {
                isInterface = managedDevice is ManagedInterface && _managedInterfaces.Contains((ManagedInterface)managedDevice);
                if (isInterface)
                    _smgiBySystemDevice.Add(systemDevice, (ManagedInterface)managedDevice);
                else
                    _smdiBySystemDevice.Add(systemDevice, managedDevice);
            }

            // Reported as a Replace of the single device, because the managed entry already
            // existed and has only gained a system device.
            if (isInterface)
            {
                ManagedInterfacesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, new[] { managedDevice }, ListAction.Replace));
                InterfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, new IManagedDevice[] { managedDevice }, ListAction.Replace));
            }
            else
            {
                ManagedEndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, new[] { managedDevice }, ListAction.Replace));
                EndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, new IManagedDevice[] { managedDevice }, ListAction.Replace));
            }

            // Automatic replacement runs after listeners have seen the connection.
            ReplaceNodesAutomatically();
        }

        /// <summary>
        /// Called when value of a connection attribute is changed
        /// </summary>
        public void ConnectionAttributeChanging(IAttributeAccessorBase attributeAccessor)
        {
            // Runs before the value changes. It offers the accessor to each matcher's
            // TryRemoveConnectionAddressAttribute until one returns true, collects no lists and
            // raises no events.
            if (_ignoreSystemModelEvents)
                return;

            // Only attributes owned by an IBusInterface are handled. A null accessor throws when
            // Owner is read.
            if (!(attributeAccessor.Owner is IBusInterface))
                return;

            lock (_lock)
            {
                for (int i = 0; i < _deviceMatchers.Count; i++)
                {
                    if (_deviceMatchers[i].TryRemoveConnectionAddressAttribute(attributeAccessor))
                        return;
                }
            }
        }

        /// <summary>
        /// Called when value of a connection attribute has changed
        /// </summary>
        public void ConnectionAttributeChanged(IAttributeAccessorBase attributeAccessor)
        {
            if (_ignoreSystemModelEvents)
                return;

            if (!(attributeAccessor.Owner is IBusInterface))
                return;

            // default values to empty list
            var addedManagedInterfaces = new List<ManagedDevice>();
            var updatedManagedInterfaces = new List<ManagedDevice>();
            // Six lists instead of four, because a changed address may add, update or remove
            // entries in either group.
            var removedManagedInterfaces = new List<ManagedDevice>();
            var addedManagedDevices = new List<ManagedDevice>();
            var updatedManagedDevices = new List<ManagedDevice>();
            var removedManagedDevices = new List<ManagedDevice>();

            lock (_lock)
            {
                for (int i = 0; i < _deviceMatchers.Count; i++)
                {
                    if (_deviceMatchers[i].TryUpdateConnectionAddressAttribute(attributeAccessor, addedManagedInterfaces, updatedManagedInterfaces, removedManagedInterfaces, addedManagedDevices, updatedManagedDevices, removedManagedDevices))
                        break;
                }
            }

            // trigger events

            if (addedManagedInterfaces.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, addedManagedInterfaces, ListAction.Add));
                InterfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, addedManagedInterfaces.ConvertAll<IManagedDevice>(x => x), ListAction.Add));
            }
            // Removals are raised between additions and updates, for interfaces here and again for
            // endpoint devices below.
            if (removedManagedInterfaces.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(removedManagedInterfaces, null, ListAction.Remove));
                InterfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(removedManagedInterfaces.ConvertAll<IManagedDevice>(x => x), null, ListAction.Remove));
            }
            if (updatedManagedInterfaces.Count > 0)
            {
                ManagedInterfacesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, updatedManagedInterfaces, ListAction.Replace));
                InterfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, updatedManagedInterfaces.ConvertAll<IManagedDevice>(x => x), ListAction.Replace));
            }
            if (addedManagedDevices.Count > 0)
            {
                ManagedEndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, addedManagedDevices, ListAction.Add));
                EndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, addedManagedDevices.ConvertAll<IManagedDevice>(x => x), ListAction.Add));
            }
            if (removedManagedDevices.Count > 0)
            {
                ManagedEndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(removedManagedDevices, null, ListAction.Remove));
                EndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(removedManagedDevices.ConvertAll<IManagedDevice>(x => x), null, ListAction.Remove));
            }
            if (updatedManagedDevices.Count > 0)
            {
                ManagedEndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<ManagedDevice>(null, updatedManagedDevices, ListAction.Replace));
                EndpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, updatedManagedDevices.ConvertAll<IManagedDevice>(x => x), ListAction.Replace));
            }
        }

        /// <summary>
        /// Gets the managed interface assigned to a system device
        /// </summary>
        private ManagedInterface TryGetManagedInterface(ISystemDevice id)
        {
            // Returns null on a miss. Neither this lookup nor the endpoint one below takes a lock;
            // their caller GetManagedDevice holds _lock.
            ManagedInterface mgi;
            _smgiBySystemDevice.TryGetValue(id, out mgi);
            return mgi;
        }

        /// <summary>
        /// Gets the managed endpoint device assigned to a system device
        /// </summary>
        private ManagedDevice TryGetManagedDevice(ISystemDevice id)
        {
            ManagedDevice mdi;
            _smdiBySystemDevice.TryGetValue(id, out mdi);
            return mdi;
        }

        /// <summary>
        /// Matches an offline interface of the show to an unassigned live interface,
        /// if each is the only one of its device type.
        /// </summary>
        private void ReplaceNodesAutomatically()
        {
            // When the setting is off, nothing runs at all, including the synchronized call.
            if (!_config.IsAutomaticNodeReplacementEnabled)
                return;

            // Each type maps to its single candidate, or to null once a second candidate of that
            // type appears. The null then stays, so three offline interfaces of one type also give
            // null.
            var offlineInterfacesByType = new Dictionary<ISystemDeviceType, ManagedInterface>();
            var unassignedInterfacesByType = new Dictionary<ISystemDeviceType, ManagedInterface>();

            // Works on a snapshot from GetInterfaces, so the classification itself runs outside
            // _lock. An interface is offline when it has no live device, has a system device and
            // CheckCanAddManagedDevice returns false. It is unassigned when it has a live device
            // and is not a show element. Endpoint devices never take part.
            foreach (var managedInterface in GetInterfaces())
            {
                if (managedInterface.LiveDevice == null)
                {
                    var systemDevice = managedInterface.SystemDevice;
                    if (systemDevice != null && !CheckCanAddManagedDevice(systemDevice))
                    {
                        if (!offlineInterfacesByType.ContainsKey(managedInterface.DeviceType))
                            offlineInterfacesByType.Add(managedInterface.DeviceType, managedInterface);
                        else
                            offlineInterfacesByType[managedInterface.DeviceType] = null;
                    }
                }
                else if (!managedInterface.IsShowElement)
                {
                    if (!unassignedInterfacesByType.ContainsKey(managedInterface.DeviceType))
                        unassignedInterfacesByType.Add(managedInterface.DeviceType, managedInterface);
                    else
                        unassignedInterfacesByType[managedInterface.DeviceType] = null;
                }
            }

            // Example: one offline interface and one unassigned interface of type T are paired
            // through TryL2M, while two unassigned interfaces of T leave that entry null and T is
            // skipped. The result of TryL2M is not used, and no change events are raised here.
            _target.ExecuteSynchronized(() =>
            {
                foreach (var pair in offlineInterfacesByType)
                {
                    ManagedInterface liveInterface;
                    if (pair.Value != null && unassignedInterfacesByType.TryGetValue(pair.Key, out liveInterface) && liveInterface != null)
                        TryL2M(liveInterface, pair.Value.SystemDevice);
                }
            });
        }

        #endregion Methods
    }
}
