/*
 * Keeps a registry of managed devices, split into interfaces and endpoint devices, each indexed by
 * its live device and by its system device, and hands the real work of creating, matching and
 * removing them to registered device handlers. The add, remove and address-change entry points all
 * follow one pattern. Under the shared static lock they offer the change to each handler in
 * registration order until one returns true, and that handler fills lists of added, removed and
 * renamed devices. After the lock is released, the matching change events are raised from those
 * lists. Each handler gets the same list and dictionary instances at registration, so handlers and
 * this class mutate shared state. After most changes, an optional pass pairs a lone offline
 * controller with a lone live interface of the same type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Diagnostics;
using Torverex.Base.Threading;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Protocol;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement.Handlers;
using Torverex.Sympholight.Live.Shared;
using Torverex.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration.Accessors;
using A;

namespace Torverex.Devices.DeviceManagement
{
	public class DevicesManager : IDevicesManager
	{
		/// <summary>
		/// Used only by ConnectToShow, to create a new system device of the managed device's type.
		/// </summary>
		private readonly SystemModel _systemModel;
		/// <summary>
		/// Linking a live device to its system device and the automatic matching pass both run
		/// through this target rather than on the calling thread.
		/// </summary>
		private readonly ISynchronizationTarget _synchronizationTarget;
		/// <summary>
		/// Read only for the switch that enables automatic node replacement in
		/// CheckForNodeConnectionChange.
		/// </summary>
		private readonly ISympholightConfigurationInternal _sympholightConfiguration;

		/// <summary>
		/// Handlers are asked in registration order, and for most operations the first one that
		/// returns true ends the search, so order decides which handler wins.
		/// </summary>
		private readonly List<IDeviceHandler> _handlers = new List<IDeviceHandler>();

		/// <summary>
		/// All managed interfaces, whether or not they are linked to a system device;
		/// InterfacesCount and GetInterfaces read this list.
		/// </summary>
		private readonly List<IManagedInterface> _interfaces = new List<IManagedInterface>();
		/// <summary>
		/// Interfaces indexed by their live device; GetManagedInterface(LiveDevice) and
		/// GetConnectedLiveDevice look devices up here.
		/// </summary>
		private readonly Dictionary<ILiveDevice, IManagedInterface> _interfacesByLive = new Dictionary<ILiveDevice, IManagedInterface>();
		/// <summary>
		/// Interfaces that have a system device, indexed by it; GetAllDevicesInShow returns exactly
		/// these values.
		/// </summary>
		private readonly Dictionary<ISystemDevice, ManagedInterface> _interfacesBySystem = new Dictionary<ISystemDevice, ManagedInterface>();

		/// <summary>
		/// All managed endpoint devices; the two dictionaries below index them by live and by
		/// system device.
		/// </summary>
		private readonly List<IManagedDevice> _endpoints = new List<IManagedDevice>();
		private readonly Dictionary<ILiveDevice, ManagedDevice> _liveEndpoints = new Dictionary<ILiveDevice, ManagedDevice>();
		private readonly Dictionary<ISystemDevice, ManagedDevice> _systemEndpoints = new Dictionary<ISystemDevice, ManagedDevice>();

		/// <summary>
		/// While true, AddSystemDevices, HandleAddressChanging and HandleAddressChanged return at
		/// once. ConnectToShow sets it while it creates and assigns a system device, and then
		/// registers that device itself.
		/// </summary>
		private bool _isAddingSystemDevice;
		private bool _isMuted;

		/// <summary>
		/// Backing delegates for the events below; each is raised with ?.Invoke, so nothing is
		/// called when there are no subscribers.
		/// </summary>
		private EventHandler<bool> _isMutedChanged;
		private EventHandler<ListChangedEventArgs<IManagedDevice>> _interfacesChanged;
		private EventHandler<ListChangedEventArgs<IManagedDevice>> _endpointDevicesChanged;
		private EventHandler<ValueEventArgs<ICollection<ISystemDevice>>> _systemDevicesAdded;
		private EventHandler<ValueEventArgs<ICollection<ISystemDevice>>> _systemDevicesRemoved;
		private EventHandler<ValueEventArgs<LiveDevice>> _liveDeviceAdded;
		private EventHandler<ValueEventArgs<LiveDevice>> _liveDeviceRemoved;

		/// <summary>
		/// Static, so every DevicesManager instance shares one lock. It guards the collections both
		/// here and inside handler calls made under it.
		/// </summary>
		private static readonly object NewSyncLock = new object();

		public DevicesManager(
			SystemModel systemModel,
			ISynchronizationTarget synchronizationTarget,
			ISympholightConfigurationInternal sympholightConfiguration)
		{
			_systemModel = systemModel;
			_synchronizationTarget = synchronizationTarget;
			_sympholightConfiguration = sympholightConfiguration;
		}

		// Properties

		public int InterfacesCount => _interfaces.Count;
		public int EndpointDevicesCount => _endpoints.Count;
		/// <summary>
		/// The setter is private; SetMuted is the only place that changes this value, and it also
		/// raises IsMutedChanged.
		/// </summary>
		public bool IsMuted
		{
			get => _isMuted;
			private set => _isMuted = value;
		}

		// Events

		public event EventHandler<bool> IsMutedChanged
		{
			add => _isMutedChanged = (EventHandler<bool>)Delegate.Combine(_isMutedChanged, value);
			remove => _isMutedChanged = (EventHandler<bool>)Delegate.Remove(_isMutedChanged, value);
		}

		public event EventHandler<ListChangedEventArgs<IManagedDevice>> InterfacesChanged
		{
			add => _interfacesChanged = (EventHandler<ListChangedEventArgs<IManagedDevice>>)Delegate.Combine(_interfacesChanged, value);
			remove => _interfacesChanged = (EventHandler<ListChangedEventArgs<IManagedDevice>>)Delegate.Remove(_interfacesChanged, value);
		}

		public event EventHandler<ListChangedEventArgs<IManagedDevice>> EndpointDevicesChanged
		{
			add => _endpointDevicesChanged = (EventHandler<ListChangedEventArgs<IManagedDevice>>)Delegate.Combine(_endpointDevicesChanged, value);
			remove => _endpointDevicesChanged = (EventHandler<ListChangedEventArgs<IManagedDevice>>)Delegate.Remove(_endpointDevicesChanged, value);
		}

		public event EventHandler<ValueEventArgs<ICollection<ISystemDevice>>> SystemDevicesAdded
		{
			add => _systemDevicesAdded = (EventHandler<ValueEventArgs<ICollection<ISystemDevice>>>)Delegate.Combine(_systemDevicesAdded, value);
			remove => _systemDevicesAdded = (EventHandler<ValueEventArgs<ICollection<ISystemDevice>>>)Delegate.Remove(_systemDevicesAdded, value);
		}

		public event EventHandler<ValueEventArgs<ICollection<ISystemDevice>>> SystemDevicesRemoved
		{
			add => _systemDevicesRemoved = (EventHandler<ValueEventArgs<ICollection<ISystemDevice>>>)Delegate.Combine(_systemDevicesRemoved, value);
			remove => _systemDevicesRemoved = (EventHandler<ValueEventArgs<ICollection<ISystemDevice>>>)Delegate.Remove(_systemDevicesRemoved, value);
		}

		public event EventHandler<ValueEventArgs<LiveDevice>> LiveDeviceAdded
		{
			add => _liveDeviceAdded = (EventHandler<ValueEventArgs<LiveDevice>>)Delegate.Combine(_liveDeviceAdded, value);
			remove => _liveDeviceAdded = (EventHandler<ValueEventArgs<LiveDevice>>)Delegate.Remove(_liveDeviceAdded, value);
		}

		public event EventHandler<ValueEventArgs<LiveDevice>> LiveDeviceRemoved
		{
			add => _liveDeviceRemoved = (EventHandler<ValueEventArgs<LiveDevice>>)Delegate.Combine(_liveDeviceRemoved, value);
			remove => _liveDeviceRemoved = (EventHandler<ValueEventArgs<LiveDevice>>)Delegate.Remove(_liveDeviceRemoved, value);
		}

		// IDevicesManager

		public IManagedDevice GetManagedDevice(ISystemDevice systemDevice)
		{
			// Interfaces are checked before endpoints, so a system device that appears in both
			// indexes resolves to its interface; null when it is in neither.
			lock (NewSyncLock)
			{
				var managedInterface = GetManagedInterface(systemDevice);
				if (managedInterface != null) return managedInterface;
				return GetManagedEndpointDevice(systemDevice);
			}
		}

		/// <summary>
		/// Returns the first non-null attribute a handler provides, or null when no handler knows
		/// the device or none is registered.
		/// </summary>
		public AttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice)
		{
			for (int i = 0; i < _handlers.Count; i++)
			{
				var attribute = _handlers[i].GetAddressAttributeForSystemDevice(systemDevice);
				if (attribute != null)
				{
					return attribute;
				}
			}
			return null;
		}

		/// <summary>
		/// The first handler that claims the device supplies the address; when none does, the out
		/// value is set to null and false is returned.
		/// </summary>
		public bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress)
		{
			for (int i = 0; i < _handlers.Count; i++)
			{
				if (_handlers[i].GetEmptyAddress(systemDevice, out emptyAddress)) return true;
			}
			emptyAddress = null;
			return false;
		}

		/// <summary>
		/// A handler returns null when it has no opinion, so the first non-null answer decides.
		/// With no answer the address counts as set (false).
		/// </summary>
		public bool IsAddressEmpty(ISystemDevice systemDevice)
		{
			for (int i = 0; i < _handlers.Count; i++)
			{
				var isEmptyAddress = _handlers[i].IsAddressUnset(systemDevice);
				if (isEmptyAddress != null)
					return isEmptyAddress.Value;
			}

			return false;
		}

		/// <summary>
		/// Returns a copy, so callers can iterate it while handlers change the underlying list.
		/// </summary>
		public IManagedInterface[] GetInterfaces()
		{
			lock (NewSyncLock)
			{
				return _interfaces.ToArray();
			}
		}

		public IManagedDevice[] GetEndpointDevices()
		{
			lock (NewSyncLock)
			{
				return _endpoints.ToArray();
			}
		}

		/// <summary>
		/// Built from _interfacesBySystem, so it holds only interfaces that currently have a system
		/// device.
		/// </summary>
		public IManagedDevice[] GetAllDevicesInShow()
		{
			lock (NewSyncLock)
			{
				IManagedDevice[] result = _interfacesBySystem.Values.ToArray();
				return result;
			}
		}

		/// <summary>
		/// Answers from the _liveEndpoints index only.
		/// </summary>
		public IManagedDevice GetManagedAvailableEndpointDevice(LiveDevice liveDevice)
		{
			lock (NewSyncLock)
			{
				return _liveEndpoints.TryGetValue(liveDevice, out var managed) ? managed : null;
			}
		}

		/// <summary>
		/// Unlike GetManagedAvailableEndpointDevice, this scans the whole _endpoints list and
		/// compares each entry's LiveDevice with ==.
		/// </summary>
		public IManagedDevice GetManagedEndpointDevice(LiveDevice liveDevice)
		{
			lock (NewSyncLock)
			{
				foreach (var managed in _endpoints)
				{
					if (managed.LiveDevice == liveDevice)
						return managed;
				}
				return null;
			}
		}

		/// <summary>
		/// The live side is preferred: the system model is searched only when the endpoint has no
		/// live device or its first live bus interface is null. Only the first bus interface on
		/// either side is used.
		/// </summary>
		public IManagedDevice GetConnectedController(IManagedDevice attachedEndpointDevice)
		{
			IManagedDevice connectedController = null;

			lock (NewSyncLock)
			{
				var liveInterface = attachedEndpointDevice.LiveDevice?.BusInterfaces[0];
				var systemInterface = attachedEndpointDevice.SystemDevice?.BusInterfaces[0];

				connectedController = liveInterface != null
					? GetConnectedLiveDevice(liveInterface)
					: GetConnectedSystemDevice(systemInterface);
			}

			return connectedController;
		}

		/// <summary>
		/// Walks from the endpoint's bus connection to the other side of a two-role bus, takes the
		/// first device there, then the first device on that device's own bus connection, and
		/// returns it if it is an interface in the show. Example: with roles [R1, R2] where the
		/// endpoint's connection is R1, the walk continues from R2. Any other role count gives
		/// null.
		/// </summary>
		private IManagedDevice GetConnectedSystemDevice(BusInterface systemInterface)
		{
			IManagedDevice connectedController = null;
			if (systemInterface?.BusConnection != null)
			{
				BusRole bus = null;
				var roles = systemInterface.BusConnection.Bus.Roles;
				if (roles.Count == 2)
				{
					bus = (roles[0] == systemInterface.BusConnection) ? roles[1] : roles[0];
				}
				var systemController = bus?.Devices.FirstOrDefault();
				if (systemController != null)
				{
					using (var enumerator = systemController.BusConnection?.Devices?.GetEnumerator())
					{
						if (enumerator != null)
						{
							// Only the first device on the controller's connection is considered.
							enumerator.MoveNext();

							var connectedDevice = enumerator.Current;
							if (connectedDevice != null)
							{
								var connectedSystemDevice = connectedDevice.Device;
								if (_interfacesBySystem.TryGetValue(connectedSystemDevice, out var interfaceValue))
								{
									connectedController = interfaceValue;
								}
							}
						}
					}
				}
			}
			return connectedController;
		}

		/// <summary>
		/// Live-side twin of GetConnectedSystemDevice, with the same two-role rule, that resolves
		/// the final device through _interfacesByLive. It takes no lock itself;
		/// GetConnectedController calls it while holding NewSyncLock.
		/// </summary>
		public IManagedDevice GetConnectedLiveDevice(LiveBusInterface endpointBusInterface)
		{
			IManagedDevice connectedController = null;

			if (endpointBusInterface?.BusConnection != null)
			{
				LiveBusRole bus = null;
				var roles = endpointBusInterface.BusConnection.Bus.Roles;
				if (roles.Count == 2)
				{
					bus = (roles[0] == endpointBusInterface.BusConnection) ? roles[1] : roles[0];
				}
				var liveController = bus?.Devices.FirstOrDefault();
				if (liveController != null)
				{
					using (var enumerator = liveController.BusConnection?.Devices?.GetEnumerator())
					{
						if (enumerator != null)
						{
							enumerator.MoveNext();

							var connectedDevice = enumerator.Current;
							if (connectedDevice != null)
							{
								var connectedLiveDevice = connectedDevice.Device;
								if (_interfacesByLive.TryGetValue(connectedLiveDevice, out var managedInterface))
								{
									connectedController = managedInterface;
								}
							}
						}
					}
				}
			}

			return connectedController;
		}

		/// <summary>
		/// Returns null when the live device is not a managed interface.
		/// </summary>
		public IManagedInterface GetManagedInterface(LiveDevice liveDevice)
		{
			lock (NewSyncLock)
			{
				return _interfacesByLive.TryGetValue(liveDevice, out var managed) ? managed : null;
			}
		}

	    /// <summary>
	    /// Rejects the pair without asking any handler when either side is null, the device types
	    /// differ, or the managed device has no live device; otherwise the first handler that
	    /// reports a match gives true.
	    /// </summary>
	    public bool MatchLiveDeviceToSystemDevice(IManagedDevice managedDevice, ISystemDevice systemDevice)
	    {
	        if (managedDevice == null ||
	            systemDevice == null ||
	            managedDevice.DeviceType != systemDevice.Type ||
	            managedDevice.LiveDevice == null)
	        {
	            return false;
	        }

	        lock (NewSyncLock)
	        {
	            for (var i = 0; i < _handlers.Count; i++)
	            {
	                if (_handlers[i].MatchLiveDeviceToOfflineDevice(managedDevice, systemDevice))
	                {
	                    return true;
	                }
	            }
	        }
	        return false;
	    }

		/// <summary>
		/// Setup receives the same collection instances this class uses and runs before the handler
		/// is added, so a handler whose Setup throws is never registered.
		/// </summary>
		public void RegisterDeviceHandler(IDeviceHandler handler)
		{
			if (handler == null)
				throw new ArgumentNullException("handler");

			if (_handlers.Contains(handler))
				throw new ArgumentException("A device handler of this type has already been registered.");

			handler.Setup(_interfaces, _interfacesByLive, _interfacesBySystem, _endpoints, _liveEndpoints, _systemEndpoints);
			_handlers.Add(handler);
		}

		/// <summary>
		/// Only interfaces whose live device is a NetDevice are muted; other interfaces and all
		/// endpoints are not touched. The event fires after the devices are updated.
		/// </summary>
		public void SetMuted(bool mute)
		{
			IsMuted = mute;
			foreach (var interfaceDevice in _interfaces)
			{
				if (interfaceDevice.LiveDevice is NetDevice netDevice)
				{
					netDevice.IsMuted = mute;
				}
			}
			_isMutedChanged?.Invoke(this, mute);
		}

		/// <summary>
		/// The first handler that accepts the live device creates or matches its system device and
		/// returns it as parent. Events follow in a fixed order: interfaces added, interfaces
		/// renamed, endpoints added, endpoints renamed, then LiveDeviceAdded. The connection check
		/// runs last.
		/// </summary>
		public void AddLiveDevice(LiveDevice liveDevice, ISystemDeviceType type)
		{
			// A null device is ignored and raises no event.
			if (liveDevice == null) return;

			var devicesAdded = new List<IManagedDevice>();
			var deviceNamesChanged = new List<IManagedDevice>();
			var endpointDevicesAdded = new List<IManagedDevice>();
			var endpointDeviceNamesChanged = new List<IManagedDevice>();

			// Create a system device.
			ISystemDevice parent = null;
			// If no handler accepts the device, parent stays null, no link is made, and only
			// LiveDeviceAdded fires.
			lock (NewSyncLock)
			{
				for (var i = 0; i < _handlers.Count; i++)
				{
					if (_handlers[i].AddLiveDevice(
						liveDevice, 
						type,
						devicesAdded, 
						deviceNamesChanged, 
						endpointDevicesAdded, 
						endpointDeviceNamesChanged,
						out parent)) break;
				}
			}

			// Associate the system device to the live device.
			if (parent != null)
				_synchronizationTarget.ExecuteSynchronized(() => liveDevice.AssignSystemDevice(parent));

			// Events are raised after the lock is released, so subscribers run without holding
			// NewSyncLock.
			if (devicesAdded.Count > 0)
			{
				_interfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, devicesAdded, ListAction.Added));
			}
			if (deviceNamesChanged.Count > 0)
			{
				_interfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, deviceNamesChanged, ListAction.DeviceNamesChanged));
			}
			if (endpointDevicesAdded.Count > 0)
			{
				_endpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, endpointDevicesAdded, ListAction.Added));
			}
			if (endpointDeviceNamesChanged.Count > 0)
			{
				_endpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, endpointDeviceNamesChanged, ListAction.DeviceNamesChanged));
			}
			_liveDeviceAdded?.Invoke(this, new ValueEventArgs<LiveDevice>(liveDevice));

			CheckForNodeConnectionChange();
		}

		/// <summary>
		/// The NetDevice is told to remove itself before any handler sees the removal. Unlike
		/// AddLiveDevice, the connection check runs before the change events are raised.
		/// </summary>
		public void RemoveLiveDevice(LiveDevice liveDevice)
		{
			if (liveDevice == null) return;

			var interfacesRemoved = new List<IManagedDevice>();
			var interfacesChanged = new List<IManagedDevice>();
			var endpointDevicesRemoved = new List<IManagedDevice>();
			var endpointDeviceNamesChanged = new List<IManagedDevice>();

			(liveDevice as NetDevice)?.RemoveDevice();

			// Remove the associated system device.
			lock (NewSyncLock)
			{
				for (var i = 0; i < _handlers.Count; i++)
				{
					if (_handlers[i].RemoveLiveDevice(
						liveDevice, 
						interfacesRemoved, 
						interfacesChanged, 
						endpointDevicesRemoved,
						endpointDeviceNamesChanged)) break;
				}
			}

			CheckForNodeConnectionChange();
			if (interfacesRemoved.Count > 0)
			{
				_interfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(interfacesRemoved, null, ListAction.Removed));
			}
			if (interfacesChanged.Count > 0)
			{
				_interfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, interfacesChanged, ListAction.DeviceNamesChanged));
			}
			if (endpointDevicesRemoved.Count > 0)
			{
				_endpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(endpointDevicesRemoved, null, ListAction.Removed));
			}
			if (endpointDeviceNamesChanged.Count > 0)
			{
				_endpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, endpointDeviceNamesChanged, ListAction.DeviceNamesChanged));
			}
			_liveDeviceRemoved?.Invoke(this, new ValueEventArgs<LiveDevice>(liveDevice));
		}

		/// <summary>
		/// Each device in the batch is offered to the handlers separately, but all events are
		/// raised once for the whole batch. SystemDevicesAdded carries the original collection
		/// whenever it is non-empty, even if no handler accepted any of its devices.
		/// </summary>
		internal void AddSystemDevices(ICollection<ISystemDevice> devices)
		{
			if (_isAddingSystemDevice || devices == null) return;

			var devicesAdded = new List<IManagedDevice>();
			var deviceNamesChanged = new List<IManagedDevice>();
			var endpointDevicesAdded = new List<IManagedDevice>();
			var endpointDeviceNamesChanged = new List<IManagedDevice>();

			lock (NewSyncLock)
			{
				foreach (var systemDevice in devices)
				{
					for (var i = 0; i < _handlers.Count; i++)
					{
						if (_handlers[i].AddSystemDevice(
							systemDevice, 
							devicesAdded, 
							deviceNamesChanged,
							endpointDevicesAdded, 
							endpointDeviceNamesChanged)) break;
					}
				}
			}

			if (devicesAdded.Count > 0)
			{
				_interfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, devicesAdded, ListAction.Added));
			}
			if (deviceNamesChanged.Count > 0)
			{
				_interfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, deviceNamesChanged, ListAction.DeviceNamesChanged));
			}
			if (endpointDevicesAdded.Count > 0)
			{
				_endpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, endpointDevicesAdded, ListAction.Added));
			}
			if (endpointDeviceNamesChanged.Count > 0)
			{
				_endpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, endpointDeviceNamesChanged, ListAction.DeviceNamesChanged));
			}
			if (devices.Count > 0)
			{
				_systemDevicesAdded?.Invoke(this, new ValueEventArgs<ICollection<ISystemDevice>>(devices));
			}
		}

		/// <summary>
		/// Works like AddLiveDevice but takes the system device from the caller, raises no
		/// LiveDeviceAdded, and runs the connection check before the change events.
		/// </summary>
		internal void AddVirtualLiveDevice(LiveDevice virtualNode, ISystemDevice systemDevice)
		{
			var devicesAdded = new List<IManagedDevice>();
			var deviceNamesChanged = new List<IManagedDevice>();
			var endpointDevicesAdded = new List<IManagedDevice>();
			var endpointDeviceNamesChanged = new List<IManagedDevice>();

			// Create a system device.
			lock (NewSyncLock)
			{
				for (var i = 0; i < _handlers.Count; i++)
				{
					if (_handlers[i].AddVirtualLiveDevice(virtualNode, systemDevice, devicesAdded,
						deviceNamesChanged, endpointDevicesAdded, endpointDeviceNamesChanged)) break;
				}
			}

			CheckForNodeConnectionChange();
			if (devicesAdded.Count > 0)
			{
				_interfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, devicesAdded, ListAction.Added));
			}
			if (deviceNamesChanged.Count > 0)
			{
				_interfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, deviceNamesChanged, ListAction.DeviceNamesChanged));
			}
			if (endpointDevicesAdded.Count > 0)
			{
				_endpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, endpointDevicesAdded, ListAction.Added));
			}
			if (endpointDeviceNamesChanged.Count > 0)
			{
				_endpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, endpointDeviceNamesChanged, ListAction.DeviceNamesChanged));
			}
		}

		/// <summary>
		/// Not gated by _isAddingSystemDevice. SystemDevicesRemoved carries the whole input
		/// collection whenever it is non-empty.
		/// </summary>
		internal void RemoveSystemDevices(ICollection<ISystemDevice> devices)
		{
			if (devices == null) return;

			var devicesRemoved = new List<IManagedDevice>();
			var deviceNamesChanged = new List<IManagedDevice>();
			var endpointDevicesRemoved = new List<IManagedDevice>();
			var endpointDeviceNamesChanged = new List<IManagedDevice>();

			lock (NewSyncLock)
			{
				foreach (var systemDevice in devices)
				{
					for (var i = 0; i < _handlers.Count; i++)
					{
						if (_handlers[i].RemoveSystemDevice(
							systemDevice, 
							devicesRemoved, 
							deviceNamesChanged,
							endpointDevicesRemoved,
							endpointDeviceNamesChanged)) break;
					}
				}
			}

			if (devicesRemoved.Count > 0)
			{
				_interfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(devicesRemoved, null, ListAction.Removed));
			}
			if (deviceNamesChanged.Count > 0)
			{
				_interfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, deviceNamesChanged, ListAction.DeviceNamesChanged));
			}
			if (endpointDevicesRemoved.Count > 0)
			{
				_endpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(endpointDevicesRemoved, null, ListAction.Removed));
			}
			if (endpointDeviceNamesChanged.Count > 0)
			{
				_endpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, endpointDeviceNamesChanged, ListAction.DeviceNamesChanged));
			}
			if (devices.Count > 0)
			{
				_systemDevicesRemoved?.Invoke(this, new ValueEventArgs<ICollection<ISystemDevice>>(devices));
			}
		}

		/// <summary>
		/// Unlinks the live device first, when there is one, and then deletes the system device
		/// from its own model.
		/// </summary>
		public void RemoveFromShow(ManagedDevice device)
		{
			device.LiveDevice?.RemoveSystemDevice();
			device.SystemDevice.Model.Delete(device.SystemDevice);
		}

		/// <summary>
		/// Creates a system device for an existing managed device, names it after the device's
		/// display name, and links the two in both directions. It then indexes the device by its
		/// new system device and reports it to listeners.
		/// </summary>
		public void ConnectToShow(ManagedDevice device, Guid desiredId)
		{
			// Disable normal notifications.
			_isAddingSystemDevice = true;
			SystemDevice systemDevice;
			// The finally block clears the suppression flag even when creation or assignment
			// throws, so later notifications are not ignored.
			try
			{
				// Create and register the system device.
				systemDevice = (SystemDevice) _systemModel.Create(device.DeviceType, desiredId);
				systemDevice.Name = device.DisplayName;

				device.LiveDevice.AssignSystemDevice(systemDevice);
				device.SystemDevice = systemDevice;
			
			}
			finally
			{
				_isAddingSystemDevice = false;
			}

			var im = device as ManagedInterface;
			bool isInterface;
			lock (NewSyncLock)
			{
				// A device is indexed as an interface only if it is a ManagedInterface already in
				// _interfaces; anything else goes into _systemEndpoints.
				isInterface = im != null && _interfaces.Contains(im);
				if (isInterface)
					_interfacesBySystem.Add(systemDevice, im);
				else
					_systemEndpoints.Add(systemDevice, device);
			}
			// Listeners get a DeviceNamesChanged event for the single device, not an Added event.
			if (isInterface)
			{
				_interfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, new IManagedDevice[] {device}, ListAction.DeviceNamesChanged));
			}
			else 
			{ 
				_endpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, new IManagedDevice[] {device}, ListAction.DeviceNamesChanged));
			}
			CheckForNodeConnectionChange();
		}

		/// <summary>
		/// Only attributes owned by a BusInterface are forwarded. No lists are collected and no
		/// events are raised; the first handler that returns true ends the search.
		/// </summary>
		internal void HandleAddressChanging(AttributeAccessorBase attr)
		{
			if (_isAddingSystemDevice || !(attr.Owner is BusInterface)) return;

			// Find handler for this attribute change.
			lock (NewSyncLock)
			{
				for (var i = 0; i < _handlers.Count; i++)
				{
					if (_handlers[i].HandleAddressChanging(attr))
						return;
				}
			}
		}

		/// <summary>
		/// Same filter as HandleAddressChanging. A single address change can add, remove and rename
		/// devices at once, and events are raised in the order added, removed, renamed, first for
		/// interfaces and then for endpoints.
		/// </summary>
		internal void HandleAddressChanged(AttributeAccessorBase attr)
		{
			if (_isAddingSystemDevice || !(attr.Owner is BusInterface)) return;

			var devicesAdded = new List<IManagedDevice>();
			var devicesChanged = new List<IManagedDevice>();
			var devicesRemoved = new List<IManagedDevice>();
			var endpointDevicesAdded = new List<IManagedDevice>();
			var endpointDevicesChanged = new List<IManagedDevice>();
			var endpointDevicesRemoved = new List<IManagedDevice>();

			lock (NewSyncLock)
			{
				for (var i = 0; i < _handlers.Count; i++)
				{
					if (_handlers[i].HandleAddressChanged(
						attr, 
						devicesAdded, 
						devicesChanged, 
						devicesRemoved,
						endpointDevicesAdded, 
						endpointDevicesChanged, 
						endpointDevicesRemoved)) break;
				}
			}

			if (devicesAdded.Count > 0)
			{
				_interfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, devicesAdded, ListAction.Added));
			}
			if (devicesRemoved.Count > 0)
			{
				_interfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(devicesRemoved, null, ListAction.Removed));
			}
			if (devicesChanged.Count > 0)
			{
				_interfacesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, devicesChanged, ListAction.DeviceNamesChanged));
			}
			if (endpointDevicesAdded.Count > 0)
			{
				_endpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, endpointDevicesAdded, ListAction.Added));
			}
			if (endpointDevicesRemoved.Count > 0)
			{
				_endpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(endpointDevicesRemoved, null, ListAction.Removed));
			}
			if (endpointDevicesChanged.Count > 0)
			{
				_endpointDevicesChanged?.Invoke(this, new ListChangedEventArgs<IManagedDevice>(null, endpointDevicesChanged, ListAction.DeviceNamesChanged));
			}
		}

		// Private

		private IManagedInterface GetManagedInterface(ISystemDevice systemDevice)
		{
			// TryGetValue leaves managed null when the key is absent. Callers are expected to hold
			// NewSyncLock, as GetManagedDevice does.
			_interfacesBySystem.TryGetValue(systemDevice, out var managed);
			return managed;
		}

		private IManagedDevice GetManagedEndpointDevice(ISystemDevice systemDevice)
		{
			// Endpoint counterpart of GetManagedInterface, with the same null result and locking
			// expectation.
			_systemEndpoints.TryGetValue(systemDevice, out var managed);
			return managed;
		}

		/// <summary>
		/// Pairs an offline controller with a live interface when each is the only one of its
		/// device type. Controllers are interfaces without a live device whose system device has a
		/// set address; candidates are live interfaces that are not show elements. A second entry
		/// of the same type sets the entry to null, which blocks that type. Example: two offline
		/// controllers of type X leave controllers[X] null, so X is skipped; one of each pairs
		/// them.
		/// </summary>
		private void CheckForNodeConnectionChange()
		{
			if (!_sympholightConfiguration.IsAutomaticNodeReplacementEnabled) return;

			var controllers = new Dictionary<ISystemDeviceType, IManagedInterface>();
			var endpoints = new Dictionary<ISystemDeviceType, IManagedInterface>();
			// Works on a snapshot, so the scan below does not hold NewSyncLock.
			var interfaces = GetInterfaces();
			foreach (var i in interfaces)
			{
				if (i.LiveDevice == null)
				{
					var sys = i.SystemDevice;
					if (sys != null && !IsAddressEmpty(sys))
					{
						if (!controllers.TryGetValue(i.DeviceType, out var it))
						{
							controllers.Add(i.DeviceType, i);
						}
						else
						{
							// duplicate found
							controllers[i.DeviceType] = null;
						}
					}
				}
				else if (!i.IsShowElement)
				{
					if (!endpoints.TryGetValue(i.DeviceType, out var it))
					{
						endpoints.Add(i.DeviceType, i);
					}
					else
					{
						// duplicate found
						endpoints[i.DeviceType] = null;
					}
				}
			}

			// Matching runs through the synchronization target, and MatchLiveDeviceToSystemDevice
			// takes the lock itself for each pair.
			_synchronizationTarget.ExecuteSynchronized(() =>
			{
				// change simple case where only one endpoint of a certain type is present
				// and only one controller in the show of that same type
				foreach (var c in controllers)
				{
					// A null value on either side marks a duplicate type, so that type is never
					// matched.
					if (c.Value != null && endpoints.TryGetValue(c.Key, out var i))
					{
						// assign live device related to endpoint to the offline controller
						if (i != null) MatchLiveDeviceToSystemDevice(i, c.Value.SystemDevice);
					}
				}
			});
		}
	}
}
