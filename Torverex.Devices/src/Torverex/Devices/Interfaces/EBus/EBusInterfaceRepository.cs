/*
 * Keeps the live EBus endpoint devices and the system model in step with the EBus master
 * interfaces the base repository tracks. A 5-second timer asks each interface to update its bus
 * status; interfaces raise BusChanged, and the handler compares the reported devices with the live
 * endpoint role, then creates and connects new endpoints and disconnects stale ones. Adding or
 * removing an interface, or adding endpoints, starts SynchronizeModel on a thread-pool task
 * through the synchronization target. That run gives masters bus connections, deletes orphaned
 * buses and binds endpoint system devices to their master's bus. The isSynchronizing and
 * synchronizationPending flags merge requests that arrive during a run into one follow-up run.
 */
using Torverex.Contracts.Internal.Threading;
using Torverex.Base.Utils;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.EBus.Topology;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using Torverex.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Timer = System.Timers.Timer;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration.Types;
using A;

namespace Torverex.Devices.Interfaces.EBus {
	internal sealed class EBusInterfaceRepository : FunctionalInterfaceRepository<IEBusInterface>, IEBusInterfaceRepository {
		private readonly DevicesManager devicesManager;
		private readonly ISynchronizationTarget synchronizationTarget;
		/// <summary>
		/// No SynchronizingObject is set, so Elapsed runs on thread-pool threads, concurrently with
		/// interface add and remove.
		/// </summary>
		private readonly Timer timer = new Timer();

		private readonly ISympholightConfigurationInternal configuration;
		/// <summary>
		/// isSynchronizing is true while SynchronizeModel runs; synchronizationPending records a
		/// request made during that run and is consumed at the end of it.
		/// </summary>
		private volatile Boolean isSynchronizing;
		private volatile Boolean synchronizationPending;

		public EBusInterfaceRepository(
			SystemModel systemModel,
			DevicesManager devicesManager,
			FunctionalInterfaceProvider functionalInterfaceProvider,
			ISynchronizationTarget synchronizationTarget,
			ISympholightConfigurationInternal configuration
			) : base(systemModel, devicesManager, functionalInterfaceProvider) {

			this.devicesManager = devicesManager;
			this.synchronizationTarget = synchronizationTarget;

			this.configuration = configuration;

			// With AutoReset the timer fires every 5000 ms, not once, and enabling it here starts
			// polling from construction.
			this.timer.Interval = 5000;
			this.timer.AutoReset = true;
			this.timer.Elapsed += this.OnTimerElapsed;
			this.timer.Enabled = true;
		}

		protected override void Dispose(Boolean disposing) {
			this.timer.Dispose();

			base.Dispose(disposing);
		}

		protected override void OnInterfaceAdded(IEBusInterface @interface) {
			@interface.BusChanged += this.OnBusChanged;

			// While a run is underway, only the flag is set, and that run starts a single
			// follow-up. Otherwise the sync is queued so the caller doesn't wait on the
			// synchronization target.
			if(this.isSynchronizing) {
				this.synchronizationPending = true;
			}
			else {
				System.Threading.Tasks.Task.Run(this.SynchronizeOnInterfaceAdded);
			}
		}

		protected override void OnInterfaceRemoved(IEBusInterface @interface) {
			@interface.BusChanged -= this.OnBusChanged;

			// Endpoints are first copied into a list so that the role's device collection isn't
			// changed while it is being enumerated. A sync is scheduled only when the removed
			// interface has a live master bus interface.
			ILiveBusInterface busInterface = @interface.LiveInterface.FindSoleInterface(EBusMasterBusInterface.Type);
			if(busInterface != null) {
				ILiveBusRole busRole = busInterface.BusConnection?.Bus?.GetRole(EBusBus.EndpointRole);
				var toBeRemoved = new List<LiveEBusEndpoint>();
				if(busRole != null) {
					foreach(LiveBusInterface endpointInterface in busRole.Devices) {
						toBeRemoved.Add((LiveEBusEndpoint)endpointInterface.Device);
					}
				}
				for(Int32 i = 0; i < toBeRemoved.Count; i++) {
					LiveEBusEndpoint deviceManager = toBeRemoved[i];
					ILiveBusInterface endPointInterface = deviceManager.FindSoleInterface(EBusEndpointBusInterface.Type);
					if(endPointInterface != null) {
						busRole.Disconnect(endPointInterface);
						this.devicesManager.RemoveLiveDevice(deviceManager);
					}

				}

				if(this.isSynchronizing) {
					this.synchronizationPending = true;
				}
				else {
					System.Threading.Tasks.Task.Run(this.SynchronizeOnInterfaceRemoved);
				}
			}
		}

		private void OnTimerElapsed(Object sender, ElapsedEventArgs e) {
			List<IEBusInterface> interfaces;

			// The snapshot is taken under the lock, so UpdateBusStatus runs without holding it and
			// is unaffected by interfaces added or removed meanwhile.
			lock(this._interfaces) {
				interfaces = new List<IEBusInterface>(this._interfaces.Values);
			}

			for(Int32 i = 0; i < interfaces.Count; i++) {
				interfaces[i].UpdateBusStatus();
			}
		}

		/// <summary>
		/// Diffs the reported devices against the live endpoints by IndexOf, that is, equality of
		/// device infos. For example, with live endpoints for A and B and reported infos B and C:
		/// B's info is matched and dropped, A goes to toBeRemoved, and C is left to be added.
		/// </summary>
		private void OnBusChanged(Object sender, EventArgs e) {
			EBusInterface eBusInterface = sender as EBusInterface;
			if(eBusInterface != null) {
				var connectedDevices = eBusInterface.GetConnectedDevices();

				var busInterface = eBusInterface.LiveInterface.FindSoleInterface(EBusMasterBusInterface.Type);
				if(busInterface != null) {
					ILiveBus bus;
					// The first change on a master creates its live bus and connects the master
					// interface to the master role.
					if(busInterface.BusConnection == null) {
						bus = new LiveBus(this.devicesManager, EBusBus.Type);
						bus.GetRole(EBusBus.MasterRole).Connect(busInterface);
					}
					else {
						bus = busInterface.BusConnection.Bus;
					}

					ILiveBusRole endpointRole = bus.GetRole(EBusBus.EndpointRole);
					List<LiveEBusEndpoint> toBeAdded = new List<LiveEBusEndpoint>();
					List<LiveEBusEndpoint> toBeRemoved = new List<LiveEBusEndpoint>();
					List<IEBusDeviceInfo> deviceInfos = new List<IEBusDeviceInfo>(connectedDevices);

					foreach(LiveBusInterface busInterface2 in endpointRole.Devices) {
						Int32 index = deviceInfos.IndexOf(((LiveEBusEndpoint)busInterface2.Device).DeviceInfo);
						if(index != -1) {
							deviceInfos.RemoveAt(index);
							continue;
						}
						toBeRemoved.Add((LiveEBusEndpoint)busInterface2.Device);
					}

					for(Int32 i = 0; i < deviceInfos.Count; i++) {
						var device = deviceInfos[i];

						// Device types for which FindEndpointType returns null are skipped and get
						// no live endpoint.
						SystemDeviceType systemDeviceType = (SystemDeviceType)EBusEndpointTypes.FindEndpointType(device.Type);
						if(systemDeviceType != null) {
							toBeAdded.Add(new LiveEBusEndpoint(this.devicesManager, (EBusDeviceInfo)device, eBusInterface, systemDeviceType, this.configuration));
						}
					}

					for(Int32 i = 0; i < toBeAdded.Count; i++) {
						LiveEBusEndpoint endpoint = toBeAdded[i];
						ILiveBusInterface endPointInterface = endpoint.FindSoleInterface(EBusEndpointBusInterface.Type);
						if(endPointInterface != null) {
							endpointRole.Connect(endPointInterface);
							this.devicesManager.AddLiveDevice(endpoint, endpoint.SystemDeviceType);
							var managedDevice = ((IDevicesManager)this.devicesManager).GetManagedAvailableEndpointDevice(endpoint);
							// When a system device is later assigned to this endpoint,
							// OnSystemDeviceChanged wires it to the master's bus.
							managedDevice.SystemDeviceChanged += this.OnSystemDeviceChanged;
						}
					}

					for(Int32 i = 0; i < toBeRemoved.Count; i++) {
						LiveEBusEndpoint deviceManager = toBeRemoved[i];
						ILiveBusInterface endPointInterface = deviceManager.FindSoleInterface(EBusEndpointBusInterface.Type);
						if(endPointInterface != null) {
							endpointRole.Disconnect(endPointInterface);
							this.devicesManager.RemoveLiveDevice(deviceManager);
						}
					}

					// Only additions start a model sync here; endpoints removed here do not start
					// one.
					if(toBeAdded.Count > 0) {
						System.Threading.Tasks.Task.Run(this.SynchronizeOnEndpointsAdded);
					}
				}
			}
		}

		private void SynchronizeModel() {
			this.isSynchronizing = true;
			Dictionary<ISystemDevice, IEBusInterface> interfaces;
			lock(this._interfaces) {
				interfaces = new Dictionary<ISystemDevice, IEBusInterface>(this._interfaces);
			}

			// Begins with every EBus bus in the model. Each bus already held by a current master
			// is dropped from the set, and a master without a connection gets a new bus. Any
			// remaining bus whose master role is unconnected is deleted.
			var busses = new HashSet<IBus>(Model.GetBussesByBusType(EBusBus.Type));
			foreach(ISystemDevice systemDevice in interfaces.Keys) {
				IBusInterface busInterface = systemDevice.FindSoleInterface(EBusMasterBusInterface.Type);
				if(busInterface.BusConnection != null) {
					busses.Remove(busInterface.BusConnection.Bus);
				}
				else {
					busInterface.BusConnection = this.Model.Create(EBusBus.Type).GetRole(EBusBus.MasterRole);
				}
			}

			foreach(IBus bus in busses) {
				if(!bus.GetRole(EBusBus.MasterRole).IsConnected()) {
					Model.Delete(bus);

				}
			}

			// Begins with every model device of a supported endpoint type. Each one still live on
			// a master is dropped from the list, and the rest have their bus connection cleared;
			// they are not deleted.
			List<ISystemDevice> toBeRemoved = this.Model.Devices.Where(p => EBusEndpointTypes.IsSupportedType(p.Type)).ToList();
			foreach(KeyValuePair<ISystemDevice, IEBusInterface> mainDevice in interfaces) {
				IBusRole busRole = mainDevice.Key.FindSoleInterface(EBusMasterBusInterface.Type).BusConnection.Bus.GetRole(EBusBus.EndpointRole);
				ILiveBusInterface liveBusInterface = mainDevice.Value.LiveInterface.FindSoleInterface(EBusMasterBusInterface.Type);

				var connectedDevices = new List<LiveEBusEndpoint>();
				if(liveBusInterface != null) {
					var liveBusRole = liveBusInterface.BusConnection?.Bus?.GetRole(EBusBus.EndpointRole);
					if(liveBusRole != null) {
						foreach(LiveBusInterface endpointInterface in liveBusRole.Devices) {
							connectedDevices.Add((LiveEBusEndpoint)endpointInterface.Device);
						}
					}
				}
				foreach(LiveEBusEndpoint connectedDevice in connectedDevices) {
					IManagedDevice managedDevice = connectedDevice.Owner.GetManagedAvailableEndpointDevice(connectedDevice);
					if(managedDevice != null) {
						ISystemDevice systemDevice = managedDevice.SystemDevice;
						if(systemDevice != null) {
							toBeRemoved.Remove(systemDevice);

						}
						else {
							// A live endpoint with no system device yet gets one through AddToShow
							// with a new Guid, which is then read back so it can be bound to the
							// master's endpoint role.
							managedDevice.AddToShow(Guid.NewGuid());
							systemDevice = managedDevice.SystemDevice;
						}
						systemDevice.FindSoleInterface(EBusEndpointBusInterface.Type).BusConnection = busRole;
					}
				}
			}

			foreach(ISystemDevice systemDevice in toBeRemoved) {
				systemDevice.FindSoleInterface(EBusEndpointBusInterface.Type).BusConnection = null;
			}

			// Any number of requests made during this run lead to one more full run.
			Boolean updateWithData = this.synchronizationPending;
			this.synchronizationPending = false;
			this.isSynchronizing = false;

			if(updateWithData) {
				System.Threading.Tasks.Task.Run(this.SynchronizePending);
			}
		}

		/// <summary>
		/// Acts only on the first assignment of a system device, where the old value is null and
		/// the new one is not. It finds the endpoint's live interface of endpoint-role type and
		/// asks the devices manager for the master connected to it. It then searches the master's
		/// system interfaces for one connected in the master role and attaches the endpoint's
		/// system interface to that bus's endpoint role. The handler unsubscribes only after it
		/// finds a bus, so a failed attempt can run again on a later change.
		/// </summary>
		private void OnSystemDeviceChanged(Object sender, ValueChangedEventArgs<ISystemDevice> e) {
			ManagedDevice device = sender as ManagedDevice;
			if(e.NewValue != null && e.OldValue == null) {
				if(device?.SystemDevice != null) {
					if(device.SystemDevice is SystemDevice systemDevice) {
						IBusInterface endPointInterface = systemDevice.FindBusInterface(EBusEndpointBusInterface.Type.Name);
						IManagedDevice masterDevice = null;
						IBus bus = null;
						for(Int32 i = 0; i < device.LiveDevice.BusInterfaces.Count; i++) {
							if(device.LiveDevice.BusInterfaces[i].Type == EBusBus.EndpointRole.InterfaceType) {
								masterDevice = ((IDevicesManagerInternal)this.devicesManager).GetConnectedLiveDevice(device.LiveDevice.BusInterfaces[i]);
								break;
							}
						}

						for(Int32 i = 0; i < masterDevice?.SystemDevice.BusInterfaces.Count; i++) {
							if(masterDevice?.SystemDevice?.BusInterfaces[i]?.BusConnection?.Description.InterfaceType == EBusBus.MasterRole.InterfaceType) {
								bus = masterDevice.SystemDevice?.BusInterfaces[i]?.BusConnection?.Bus;
								break;
							}
						}

						if(bus != null) {
							IBusRole endpointRole = bus.GetRole(EBusBus.EndpointRole);
							endPointInterface.BusConnection = endpointRole;
							device.SystemDeviceChanged -= this.OnSystemDeviceChanged;
						}
					}
				}
			}
		}

		/// <summary>
		/// Each of these four entry points runs SynchronizeModel through the synchronization
		/// target's ExecuteSynchronized.
		/// </summary>
		private void SynchronizeOnInterfaceAdded() => this.synchronizationTarget.ExecuteSynchronized(this.SynchronizeModel);

		private void SynchronizeOnInterfaceRemoved() => this.synchronizationTarget.ExecuteSynchronized(this.SynchronizeModel);

		private void SynchronizeOnEndpointsAdded() => this.synchronizationTarget.ExecuteSynchronized(this.SynchronizeModel);

		private void SynchronizePending() => this.synchronizationTarget.ExecuteSynchronized(this.SynchronizeModel);
	}
}
