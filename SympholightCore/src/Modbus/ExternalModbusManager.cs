/*
 * Keeps, for the current show, one ExternalModbusDevice wrapper per serial Modbus endpoint device,
 * keyed by system device ID, and creates, relinks and removes these wrappers as device-manager,
 * system-model and show-file events arrive. Each Client-protocol wrapper is linked to the live
 * serial interface of the master node on the same RS-485 bus, reached either from the master side
 * or from the endpoint side. A value-processing flag is turned off when a show starts opening and
 * back on when loading finishes, and it is pushed to every wrapper and handed to each new one. The
 * constructor registers the built-in device configurations before subscribing to events, and
 * Dispose tears this down in reverse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Torverex.Base;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Interfaces.Modbus.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Serial.Topology;
using Torverex.Modbus;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices.Values;
using Torverex.Sympholight.Modbus;

namespace SympholightCore.Modbus {
	/// <summary>
	/// This class maintains a set of <see cref="ExternalModbusDevice"/>s for one show.
	/// </summary>
	public class ExternalModbusManager : IDisposable {
		/// <summary>
		/// Held around the dictionary in GetModbusDevice, Dispose and the two value-processing
		/// show-file handlers, and by the show-creating handler while it deletes every wrapper.
		/// </summary>
		private readonly object _accessLock = new object();
		/// <summary>
		/// Keyed by the system device ID of the endpoint. AddSerialModbusDevice checks ContainsKey
		/// before adding, so each ID holds at most one wrapper; the dictionary's own Add would
		/// throw on a duplicate key.
		/// </summary>
		private readonly Dictionary<Guid, ExternalModbusDevice> _modbusDevices = 
			new Dictionary<Guid, ExternalModbusDevice>();
		
		private readonly IDevicesManager _devicesManager;
		private readonly ISystemModel _systemModel;
		private readonly IShowFileManager _showFileManager;
		private readonly IFunctionalInterfaceRepository<ISerialInterface> _serialInterfaceRepository;
		/// <summary>
		/// Resolved from the IoC container once, in the constructor.
		/// </summary>
		private readonly ModbusDeviceRepositorySympholight _modbusDeviceRepository;
		
		/// <summary>
		/// Set on the first Dispose call. Dispose() passes its negation, so any later call reaches
		/// the protected overload with false and returns at once.
		/// </summary>
		private bool _isDisposed;
		/// <summary>
		/// Not readonly because DisposeModbusManager receives it by reference. Every wrapper gets
		/// this manager when it is created.
		/// </summary>
		private IModbusManager _modbusManager;
		/// <summary>
		/// Starts true. ShowOpening sets it to false and FinishLoad sets it back to true. Each new
		/// wrapper receives its current value, so a device added during a show load starts with
		/// processing off.
		/// </summary>
		private bool _canDoValueProcessing;

#region Constructors
		/// <summary>
		/// Constructs the ModbudManager.
		/// </summary>
		/// <param name="showFileManager">Show ile manager.</param>
		/// <param name="devicesManager">Devices manager.</param>
		/// <param name="systemModel">System model.</param>
		/// <param name="serialInterfaceRepository"></param>
		public ExternalModbusManager(IShowFileManager showFileManager, 
			IDevicesManager devicesManager, ISystemModel systemModel,
			IFunctionalInterfaceRepository<ISerialInterface> serialInterfaceRepository) {
			// All four dependencies are required. The event subscriptions below and the linking
			// methods use each of them without further null checks.
			if(showFileManager == null)
				throw new ArgumentNullException("showFileManager");
			if(devicesManager == null)
				throw new ArgumentNullException("devicesManager");
			if(systemModel == null)
				throw new ArgumentNullException("systemModel");
			if(serialInterfaceRepository == null)
				throw new ArgumentNullException("serialInterfaceRepository");

			_showFileManager = showFileManager;
			_devicesManager = devicesManager;
			_systemModel = systemModel;
			_serialInterfaceRepository = serialInterfaceRepository;
			// Must come before InitializeDeviceConfigurations, which adds configurations through
			// ModbusManager, and before any wrapper is created, because each wrapper receives this
			// manager.
			_modbusManager = ModbusManagerFactory.GetModbusManager();
			_modbusDeviceRepository = IoC.Get<ModbusDeviceRepositorySympholight>();
			_canDoValueProcessing = true;

			// Runs before any handler is attached, so the built-in configurations are already in
			// ModbusManager.DeviceConfigs when an event first creates a device.
			InitializeDeviceConfigurations();
			
			// Connect model change handlers...
			_devicesManager.EndpointDevicesChanged += Handle_devicesManagerEndpointDevicesChanged;
			// InterfacesChanged drives linking from the master side, and EndpointDevicesChanged
			// (above) creates, deletes and relinks wrappers from the endpoint side.
			_devicesManager.InterfacesChanged += Handle_devicesManagerInterfacesChanged;
			_devicesManager.IsMutedChanged += Handle_devicesManagerIsMutedChanged;
			_devicesManager.LiveDeviceAdded += Handle_devicesManagerLiveDeviceAdded;
			_devicesManager.LiveDeviceRemoved += Handle_devicesManagerLiveDeviceRemoved;
			_devicesManager.SympholightInstancesChanged += Handle_devicesManagerSympholightInstancesChanged;
			// AttributeChanged forwards edits of a Modbus bus interface's configuration ID, bus
			// ID, active flag or value setup to the matching wrapper.
			_systemModel.AttributeChanged += Handle_systemModelAttributeChanged;
			// DeviceConnected relinks a serial Modbus endpoint when it is connected to a bus role
			// after it already exists.
			_systemModel.DeviceConnected += Handle_systemModelDeviceConnected;
			// Cleared drops every wrapper and also deletes each one from the Modbus manager's
			// device list.
			_systemModel.Cleared += Handle_systemModelCleared;
			_systemModel.DeviceDeleted += Handle_systemModelDeviceDeleted;
			
			// Connect file handling handlers...
			_showFileManager.ShowCreating += Handle_showFileManagerShowCreating;
			// ShowOpening and FinishLoad bracket a show load. Value processing is off in every
			// wrapper between the two events.
			_showFileManager.ShowOpening += HandleShowFileManagerShowOpening;
			_showFileManager.FinishLoad += HandleShowFileManagerFinishLoad;
		}

#endregion

#region IDisposable Implementation
		/// <summary>
		/// Passing !_isDisposed makes the first call run the full teardown and every later call
		/// pass false, which the overload ignores.
		/// </summary>
		public void Dispose() {
			Dispose(!_isDisposed);
		}

		/// <summary>
		/// The teardown runs in this order: set the flag, dispose and drop the wrappers under the
		/// lock, detach every handler, and release the manager last. Each wrapper is therefore
		/// disposed while the manager it was built with still exists.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if(!disposing)
				return;
			
			// Set before any teardown step, so a repeated Dispose() call skips the body even if a
			// step below throws.
			_isDisposed = true;

			lock (_accessLock) {
				// Unlike DeleteModbusDevice and the Cleared handler, this loop raises no
				// ModbusDeviceRemoved event for the wrappers it disposes.
				foreach (KeyValuePair<Guid, ExternalModbusDevice> kvp in _modbusDevices) {
					kvp.Value.Dispose();
				}
				// Cleared after the loop, not inside it, because changing a Dictionary while
				// enumerating it throws InvalidOperationException.
				_modbusDevices.Clear();
			}

			// Disconnect file handling handlers...
			_showFileManager.ShowCreating -= Handle_showFileManagerShowCreating;
			_showFileManager.ShowOpening -= HandleShowFileManagerShowOpening;
			_showFileManager.FinishLoad -= HandleShowFileManagerFinishLoad;

			// Disconnect model change handlers...
			_devicesManager.EndpointDevicesChanged 
				-= Handle_devicesManagerEndpointDevicesChanged;
			_devicesManager.InterfacesChanged 
				-= Handle_devicesManagerInterfacesChanged;
			_devicesManager.IsMutedChanged 
				-= Handle_devicesManagerIsMutedChanged;
			_devicesManager.LiveDeviceAdded 
				-= Handle_devicesManagerLiveDeviceAdded;
			_devicesManager.LiveDeviceRemoved 
				-= Handle_devicesManagerLiveDeviceRemoved;
			_devicesManager.SympholightInstancesChanged 
				-= Handle_devicesManagerSympholightInstancesChanged;
			_systemModel.AttributeChanged 
				-= Handle_systemModelAttributeChanged;
			_systemModel.DeviceConnected 
				-= Handle_systemModelDeviceConnected;
			_systemModel.Cleared 
				-= Handle_systemModelCleared;
			_systemModel.DeviceDeleted 
				-= Handle_systemModelDeviceDeleted;

			// Runs after every handler is detached, so no event can reach the manager during or
			// after its release. The factory receives the field by reference.
			ModbusManagerFactory.DisposeModbusManager(ref _modbusManager);
		}
#endregion
		/// <summary>
		/// With this reference the <see cref="IModbusManager"/> can be accessed if needed by user code.
		/// </summary>
		public IModbusManager ModbusManager {
			// Returns the field as it stands. After Dispose this is whatever DisposeModbusManager
			// left in the field.
			get { return _modbusManager; }
		}

		public IReadOnlyList<IDeviceConfig> DeviceConfigs {
			// Reads through to the manager's configuration list, which holds at least the three
			// built-in configurations registered by the constructor.
			get { return ModbusManager.DeviceConfigs.Configs; }
		}

#region Public Stuff
		/// <summary>
		/// Raised only by AddSerialModbusDevice, after the new wrapper is already in the
		/// dictionary, so a subscriber's call to GetModbusDevice finds it.
		/// </summary>
		public event EventHandler<ExternalModbusDeviceEventArgs> ModbusDeviceAdded;
		/// <summary>
		/// Raised by DeleteModbusDevice and by the Cleared handler before the wrapper is disposed,
		/// so subscribers still receive a live object.
		/// </summary>
		public event EventHandler<ExternalModbusDeviceEventArgs> ModbusDeviceRemoved;

		/// <summary>
		/// Returns null when the ID has no wrapper. The lookup runs under _accessLock.
		/// </summary>
		public ExternalModbusDevice GetModbusDevice(Guid deviceId) {
			lock (_accessLock) {
				ExternalModbusDevice modbusDevice;
				_modbusDevices.TryGetValue(deviceId, out modbusDevice);
				return modbusDevice;
			}
		}

		/// <summary>
		/// Is called over <see cref="Handle_devicesManagerEndpointDevicesChanged"/> when an endpoint device with
		/// type <see cref="SerialRs485EndpointTypes.SerialModbusDevice"/> appears. Will automatically be removed when
		/// <see cref="Handle_devicesManagerEndpointDevicesChanged"/> says that the device was removed.
		/// </summary>
		/// <param name="managedDevice">Modbus serial endpoint device to be created.</param>
		public ExternalModbusDevice AddSerialModbusDevice(
				IManagedDevice managedDevice) {
			// Returns null without any change for a null device, a device of another type, a
			// device without a SystemDevice, an ID already present, or a device without a
			// ModbusBusSerialInterface. A wrapper comes back only when a new one was created.
			if(managedDevice == null)
				return null;

			if(managedDevice.DeviceType != SerialRs485EndpointTypes.SerialModbusDevice)
				return null;

			ExternalModbusDevice modbusDevice = null;
			ISystemDevice systemDevice = managedDevice.SystemDevice;

			if(systemDevice == null)
				return null;

			// A repeated add for a known ID returns null, not the wrapper already stored, and
			// raises no second ModbusDeviceAdded.
			if(!_modbusDevices.ContainsKey(managedDevice.SystemDeviceID)) {
				// The Modbus serial bus interface must exist on the system device. Without it no
				// wrapper is made, and the endpoint stays out of the dictionary, so the linking
				// methods skip it later.
				IBusInterface modbusBusSerialInterface = systemDevice.FindSoleInterface(
					ModbusBusSerialInterface.Type);
				if(modbusBusSerialInterface != null) {
					// Receives the current _canDoValueProcessing, so a device created between
					// ShowOpening and FinishLoad starts with processing off and is switched on by
					// FinishLoad.
					modbusDevice = new ExternalModbusDevice(_canDoValueProcessing, managedDevice, ModbusManager);
					_modbusDevices.Add(managedDevice.SystemDeviceID, modbusDevice);
					// Raised after the dictionary insert, so handlers see the device through
					// GetModbusDevice.
					ModbusDeviceAdded?.Invoke(this, new ExternalModbusDeviceEventArgs(modbusDevice));
				}
			}
			return modbusDevice;
		}

		/// <summary>
		/// Is called over <see cref="Handle_devicesManagerInterfacesChanged"/> when a serial master interface with
		/// device type <see cref="SymplNodeTypes.SymplSerial"/> appears. Sets all serial interfaces of devices
		/// which are connected to the master bus. Only devices with <see cref="ModbusProtocolType"/> Client can 
		/// be handled this way.
		/// </summary>
		/// <param name="managedMasterDevice">Managed device connected to master interface.</param>
		public void SetSerialInterfaceBySerialMasterDevice(IManagedDevice managedMasterDevice) {
			// Walks from the master node's RS-485 master bus interface to its bus and that bus's
			// endpoint role. For each endpoint that is a known serial Modbus wrapper with Client
			// protocol, it sets the live serial interface to the repository entry whose device is
			// this master, or to null when no such entry exists.
			if(managedMasterDevice.DeviceType != SymplNodeTypes.SymplSerial)
				return;
			
			if(managedMasterDevice.SystemDevice != null) {
				IBusInterface iMasterBus = managedMasterDevice.SystemDevice.FindSoleInterface(
									SerialRs485MasterBusInterface.Type);

				// Any missing link in the chain of master interface, bus connection and bus ends
				// the method quietly, with no wrapper changed.
				if(iMasterBus?.BusConnection?.Bus != null) {
					IBusRole endpointRole = iMasterBus.BusConnection.Bus.GetRole(
						SerialRs485Bus.EndpointRole);
					if(endpointRole != null) {
						foreach(IBusInterface endpointBusInterface in endpointRole.Devices) {
							ExternalModbusDevice modbusDevice;
							// All four conditions must hold: the endpoint interface type, a device
							// on it, the serial Modbus device type, and an existing wrapper under
							// that device's ID. Endpoints without a wrapper, for example those
							// whose AddSerialModbusDevice returned null, are skipped.
							if(endpointBusInterface.Type == SerialRs485EndpointBusInterface.Type
									&& endpointBusInterface.Device != null 
									&& endpointBusInterface.Device.Type == SerialRs485EndpointTypes.SerialModbusDevice 
									&& _modbusDevices.TryGetValue(endpointBusInterface.Device.ID, out modbusDevice)) {
								// Only ModbusProtocolType Client can handle external serial interface
								if(modbusDevice.ProtocolType != ModbusProtocolType.Client)
									continue;

								// Scans the repository's live serial interfaces for the one that
								// belongs to this master. The first match is used.
								bool isFound = false;
								foreach(ISerialInterface serialInterface 
										in _serialInterfaceRepository.Interfaces) {
									// Compares the repository interface's device ID with the
									// master's SystemDeviceID. For example, a master whose ID
									// matches the second repository entry links every Client
									// endpoint on its bus to that entry.
									if(serialInterface.Device.ID == managedMasterDevice.SystemDeviceID) {
										modbusDevice.SetLiveSerialInterface(serialInterface);
										isFound = true;
										break;
									}
								}
								// No repository interface belongs to this master, so each Client
								// endpoint on its bus is explicitly unlinked rather than left
								// pointing at an earlier interface.
								if(!isFound) { // Set null 
									modbusDevice.SetLiveSerialInterface(null);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Is called over <see cref="Handle_devicesManagerEndpointDevicesChanged"/> when a serial endpoint interface with
		/// device type <see cref="SerialRs485EndpointTypes.SerialModbusDevice"/> appears. Gets the serial master interface
		/// and sets the serial endpoint interface which is connected to the endpoint bus. 
		/// </summary>
		/// <param name="managedEndpointDevice">Managed device connected to endpoint interface.</param>
		public void SetSerialInterfaceBySerialEndpointDevice(IManagedDevice managedEndpointDevice) {
			// Works from the endpoint side. It finds the endpoint's RS-485 endpoint bus interface,
			// its bus, and that bus's master role. For a master of the serial node type, it links
			// this endpoint's wrapper to the repository interface of that master, or to null when
			// none is found.
			if(managedEndpointDevice.DeviceType != SerialRs485EndpointTypes.SerialModbusDevice)
				return;

			if(managedEndpointDevice.SystemDevice != null) {
				IBusInterface endpointBusInterface = managedEndpointDevice.SystemDevice.FindSoleInterface(
					SerialRs485EndpointBusInterface.Type);
				// Ends quietly when the endpoint is not connected to a bus.
				if(endpointBusInterface?.BusConnection?.Bus != null) {
					IBusRole masterRole = endpointBusInterface.BusConnection.Bus.GetRole(
												SerialRs485Bus.MasterRole);
					IBusRole endpointRole = endpointBusInterface.BusConnection.Bus.GetRole(
												SerialRs485Bus.EndpointRole);
					// Both roles must exist on the bus. Only the master role is iterated; the
					// endpoint role is only checked for presence.
					if(masterRole != null && endpointRole != null) {
						// There is only one master
						foreach(IBusInterface masterBusInterface in masterRole.Devices) {
							ExternalModbusDevice modbusDevice;
							// The wrapper lookup uses the endpoint's own SystemDeviceID, so the
							// same wrapper is examined for every master entry. An endpoint without
							// a wrapper never reaches the linking code.
							if(masterBusInterface.Type == SerialRs485MasterBusInterface.Type
									&& masterBusInterface.Device != null 
									&& masterBusInterface.Device.Type == SymplNodeTypes.SymplSerial 
									&& _modbusDevices.TryGetValue(managedEndpointDevice.SystemDeviceID, out modbusDevice)) {
								// Only ModbusProtocolType Client can handle external serial interface
								if(modbusDevice.ProtocolType != ModbusProtocolType.Client)
									return;

								bool isFound = false;
								foreach(ISerialInterface serialInterface 
										in _serialInterfaceRepository.Interfaces) {
									// Matches the repository interface whose device is the
									// master's device, found through the bus, not through the
									// managed endpoint passed in.
									if(serialInterface.Device.ID == masterBusInterface.Device.ID) {
										modbusDevice.SetLiveSerialInterface(serialInterface);
										isFound = true;
										break;
									}
								}
								// With no repository interface for the master, the endpoint is
								// unlinked with null.
								if(!isFound) { // Set null
									modbusDevice.SetLiveSerialInterface(null);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the entry, raises ModbusDeviceRemoved, then disposes the wrapper. It returns
		/// false, with no event, for an unknown ID. It does not take _accessLock itself; a caller
		/// that already holds it, such as the show-creating handler, re-enters the Monitor without
		/// blocking. It also leaves the Modbus manager's device list untouched, unlike the Cleared
		/// handler.
		/// </summary>
		public bool DeleteModbusDevice(Guid id) {
			if(_modbusDevices.TryGetValue(id, out ExternalModbusDevice modbusDevice)) {
				_modbusDevices.Remove(id);
				ModbusDeviceRemoved?.Invoke(this, new ExternalModbusDeviceEventArgs(modbusDevice));
				modbusDevice.Dispose();
				return true;
			}
			return false;
		}
#endregion
#region Common Event Handlers: File Handling
		/// <summary>
		/// Tries to delete all modbus devices without any effort to escape. Has two 
		/// advantages: performance of clearing the show (obviously) and stay clear from 
		/// restoring errors in the editor.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Handle_showFileManagerShowCreating(object sender, CancelEventArgs e) {
			// Runs under _accessLock, so GetModbusDevice and the show-file handlers cannot run
			// between the deletions.
			lock(_accessLock) {
				// The keys are copied first because DeleteModbusDevice removes entries, and
				// changing a Dictionary while enumerating its Keys would throw. Each deletion
				// raises ModbusDeviceRemoved.
				var keys = _modbusDevices.Keys.ToArray();
				
				foreach(Guid key in keys)
					DeleteModbusDevice(key);
			}
		}
		
		/// <summary>
		/// Handles <see cref="IShowFileManager.FinishLoad"/>.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HandleShowFileManagerFinishLoad(object sender, EventArgs e) {
			// Set before the loop, so any wrapper created from now on also starts with processing
			// on.
			_canDoValueProcessing = true;
			lock(_accessLock) {
				// The new show was loaded, so the live values should now that to be correct 
				// and forwarding into the modbus needs to be reactivated.
				foreach(KeyValuePair<Guid, ExternalModbusDevice> kvp in _modbusDevices) {
					// Pushes true to every wrapper that existed during loading, including those
					// created while the flag was false.
					kvp.Value.SetCanDoValueProcessing(_canDoValueProcessing);
				}
			}
		}
		
		/// <summary>
		/// Handles <see cref="IShowFileManager.ShowOpening"/>.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HandleShowFileManagerShowOpening(object sender, EventArgs e) {
			// The show is replaced going to be replaced so we better stop value processing as 
			// soon as possible (the live value fire before we get the notification via modelChanged event).
			_canDoValueProcessing = false;
			// The field was cleared before this lock, so wrappers created during loading are built
			// with false as well. FinishLoad turns all of them back on.
			lock(_accessLock) {
				// The show is going to be replaced so we better stop forwarding anything into the modbus.
				foreach(KeyValuePair<Guid, ExternalModbusDevice> kvp in _modbusDevices) {
					kvp.Value.SetCanDoValueProcessing(_canDoValueProcessing);
				}
			}
		}
#endregion
#region Common Event Handlers: model changing events
		/// <summary>
		/// Handles the delete device event.
		/// </summary>
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Event arguments.</param>
		private void Handle_systemModelDeviceDeleted(object sender, 
		                                             SystemDeviceEventArgs e) {
			// A deletion batch can hold several devices. Only serial Modbus endpoint types are
			// passed on, and an ID without a wrapper makes DeleteModbusDevice return false with no
			// effect.
			foreach(ISystemDevice device in e.Devices) {
				if(device.Type == SerialRs485EndpointTypes.SerialModbusDevice) {
					DeleteModbusDevice(device.ID);
				}
			}
		}
		/// <summary>
		///  Handles the clear event.
		/// </summary>
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Event arguments.</param>
		private void Handle_systemModelCleared(object sender, 
		                                       EventArgs e) {
			// Reset the status of all.
			ModbusManager.SetAllDevicesIsActive(false);
			// Each wrapper gets its removal event, is disposed, and is then deleted from the
			// Modbus manager's own device list by the same ID. DeleteModbusDevice does not perform
			// this last step.
			foreach(KeyValuePair<Guid, ExternalModbusDevice> kvp in _modbusDevices) {
				ModbusDeviceRemoved?.Invoke(this, new ExternalModbusDeviceEventArgs(kvp.Value));
				kvp.Value.Dispose();
				ModbusManager.ModbusDevices.DeleteModbusDevice(kvp.Key);
			}
			// Cleared only after the loop, because removing entries while iterating the dictionary
			// would throw.
			_modbusDevices.Clear();
		}
		
		private void Handle_systemModelDeviceConnected(object sender,
		                                               BusRoleEventArgs e
		) {
			// Reacts only to the endpoint side of a connection. A master connection is handled
			// through InterfacesChanged with a Reset action.
			if(e.BusInterface?.Device != null) {
				if(e.BusInterface?.Device.Type == SerialRs485EndpointTypes.SerialModbusDevice) {
					// The system device is mapped to its managed device, because the endpoint-side
					// linker reads DeviceType, SystemDevice and SystemDeviceID from the managed
					// form.
					var managedDevice = _devicesManager.GetManagedDevice(e.BusInterface?.Device);
					SetSerialInterfaceBySerialEndpointDevice(managedDevice);
				}
			}
		}
		
		private void Handle_systemModelAttributeChanged(object sender, 
		                                                AttributeEventArgs e) {
			// Four filters run in order before any lookup: the owner exists, the owner has a
			// generic or serial Modbus bus interface type, the owner is an IBusInterface, and the
			// interface has a device.
			if(e.Attribute.Owner == null)
				return;

			if(e.Attribute.Owner.Type != ModbusBusGenericInterface.Type
					&& e.Attribute.Owner.Type != ModbusBusSerialInterface.Type)
				return;

			IBusInterface busInterface = e.Attribute.Owner as IBusInterface;
			if(busInterface == null)
				return;

			if(busInterface.Device == null)
				return;

			// The interface's device ID is the dictionary key used by AddSerialModbusDevice, so
			// attribute changes reach the wrapper of the owning endpoint.
			Guid deviceId = busInterface.Device.ID;
			if(_modbusDevices.TryGetValue(deviceId, out ExternalModbusDevice modbusDevice)) {
				// Each branch unboxes the attribute value to an exact type: Guid for the config
				// ID, byte for the bus ID, bool for the active flag. A boxed value of any other
				// type throws InvalidCastException. A value-setup change only refreshes timing,
				// and any other descriptor is ignored.
				if(e.Attribute.Descriptor == ModbusBusGenericInterface.AttributeConfigId) {
					modbusDevice.DeviceConfigId = (Guid)e.Attribute.GetValue();
				}
				else if(e.Attribute.Descriptor == ModbusBusSerialInterface.AttributeBusId) {
					modbusDevice.BusId = (byte)e.Attribute.GetValue();
				}
				else if(e.Attribute.Descriptor == ModbusBusGenericInterface.AttributeActive) {
					modbusDevice.IsActive = (bool)e.Attribute.GetValue();
				}
				else if(e.Attribute.Descriptor == ModbusBusGenericInterface.AttributeValuesSetup) {
					modbusDevice.UpdateRefreshTime();
				}
			}
		}

		private void Handle_devicesManagerSympholightInstancesChanged(object sender, EventArgs e) {

		}

		private void Handle_devicesManagerLiveDeviceAdded(object sender, ValueEventArgs<ILiveDevice> e) {
			IManagedInterface managedInterface = _devicesManager.GetManagedInterface(e.Value);
		}

		private void Handle_devicesManagerLiveDeviceRemoved(object sender, ValueEventArgs<ILiveDevice> e) {
			IManagedInterface managedInterface = _devicesManager.GetManagedInterface(e.Value);
		}

		private void Handle_devicesManagerIsMutedChanged(object sender, bool e) {

		}

		/// <summary>
		/// Acts only on Reset notifications, and only for serial master nodes listed in NewItems.
		/// Add and Remove notifications on interfaces change nothing here, and a null NewItems is
		/// skipped.
		/// </summary>
		private void Handle_devicesManagerInterfacesChanged(object sender, ListChangedEventArgs<IManagedDevice> e) {
			if(e.NewItems != null) {
				foreach(IManagedDevice managedDevice in e.NewItems) {
					if(e.Action == ListAction.Reset) {
						if(managedDevice.DeviceType == SymplNodeTypes.SymplSerial) {
							SetSerialInterfaceBySerialMasterDevice(managedDevice);
						}
					}
				}
			}
		}

		/// <summary>
		/// Add creates a wrapper and links it, Remove deletes the wrapper, and Reset only relinks
		/// devices that already have wrappers. Any other action is ignored.
		/// </summary>
		private void Handle_devicesManagerEndpointDevicesChanged(object sender, ListChangedEventArgs<IManagedDevice> e) {
			switch(e.Action) {
				case ListAction.Add:
					foreach(IManagedDevice managedDevice in e.NewItems) {
						if(managedDevice.DeviceType == SerialRs485EndpointTypes.SerialModbusDevice) {
							// Must run before the linking call, because the linker finds the
							// wrapper through the dictionary. An endpoint that
							// AddSerialModbusDevice rejected is then skipped by the linker.
							AddSerialModbusDevice(managedDevice);
							// The master's interface was reported before this endpoint existed.
							SetSerialInterfaceBySerialEndpointDevice(managedDevice);
						}
					}
					break;
				case ListAction.Remove:
					foreach(IManagedDevice managedDevice in e.OldItems) {
						if(managedDevice.DeviceType == SerialRs485EndpointTypes.SerialModbusDevice) {
							// Deletes by SystemDeviceID, the same key used on Add. This raises
							// ModbusDeviceRemoved and disposes the wrapper.
							DeleteModbusDevice(managedDevice.SystemDeviceID);
						}
					}
					break;
				case ListAction.Reset:
					// Reset creates no wrappers. Endpoints that arrive only through a Reset and
					// were never added stay without a wrapper, and the linker skips them.
					foreach(IManagedDevice managedDevice in e.NewItems) {
						if(managedDevice.DeviceType == SerialRs485EndpointTypes.SerialModbusDevice) {
							// Without this the serial client device is offline with 
							// online master because no new mandged ISerialInterface will be created 
							// when there already is an existing one for an online device (so no notification in
							// SympholightDevicesManager.CreateOrUpdatedLiveDevice() will appear).
							SetSerialInterfaceBySerialEndpointDevice(managedDevice);
						}
					}
					break;
			}
		}
#endregion
		/// <summary>
		/// Registers the three built-in device configurations, each under a fixed Guid parsed from
		/// a literal, so every start produces the same IDs. CreateInitialGeniusChannelConfigs is
		/// called twice, with 4 and 8 channels, both with newGeniusHardware and supportScaledValues
		/// set to true.
		/// </summary>
		private void InitializeDeviceConfigurations() {
			// Create initial device setups!
			CreateInitialChinaDTSUChannelConfigs(ModbusManager,
				Guid.Parse("844E5E6B-F16E-405F-AD23-91EAB0F107CC"),
				"DTSU 8588");

			CreateInitialGeniusChannelConfigs(ModbusManager,
				Guid.Parse("D45EB20E-C773-4624-9607-865D6887A39F"),
				"Lumenta Genius 4 Channel",
				4, true, true);

			CreateInitialGeniusChannelConfigs(ModbusManager,
				Guid.Parse("A7A993D9-6F8A-4061-B4D7-DB19DB2673C6"),
				"Lumenta Genius 8 Channel",
				8, true, true);
		}

		/// <summary>
		/// Builds one read-only configuration of 18 values, all read from holding registers with
		/// writes disabled, no refresh-time watches, and a factor of 1.0. It is added to the
		/// manager only after every value is attached.
		/// </summary>
		private static void CreateInitialChinaDTSUChannelConfigs(IModbusManager modbusManager, Guid configId, string configName) {
			string valueName;
			var config = modbusManager.Factory.CreateDeviceConfig(configId, configName, 250);

			valueName = "Total Active Power";
			// Most values here use two registers and list four byte mappings with the
			// higher-numbered register first. For example, this value reads 1 high, 1 low, 0 high,
			// 0 low.
			config.ValueConfigs.AddValueConfig(
				modbusManager.Factory.CreateValueConfig(
					valueName,
					"kWh",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(1, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(1, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(0, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(0, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
					)
				);

			valueName = "Total Reverse Active Power";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
					"kWh",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(11, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(11, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(10, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(10, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			// The only integer value in this configuration, mapped to the two bytes of the single
			// register 3504, unlike the four-byte float values around it.
			valueName = "Table Number";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
					"",
					"",
					ModbusValueType.IntTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(3504, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(3504, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
					1.0,
					""
				)
			);

			// The per-phase values below use consecutive even/odd register pairs, 100/101 through
			// 144/145, each listed odd register first.
			valueName = "A Phase Voltage";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
					"V",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(101, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(101, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(100, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(100, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			valueName = "B Phase Voltage";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
					"V",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(103, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(103, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(102, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(102, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			valueName = "C Phase Voltage";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
					"V",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(105, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(105, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(104, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(104, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			valueName = "A Phase Current";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
					"A",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(107, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(107, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(106, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(106, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			valueName = "B Phase Current";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
					"A",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(109, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(109, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(108, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(108, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			valueName = "C Phase Current";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
					"A",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(111, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(111, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(110, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(110, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			// The phase-power values use pairs 112/113 to 116/117, and the total uses 118/119.
			valueName = "A phase active power";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
                    "kW",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(113, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(113, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(112, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(112, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			valueName = "B phase active power";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
                    "kW",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(115, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(115, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(114, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(114, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			valueName = "C phase active power";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
                    "kW",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(117, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(117, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(116, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(116, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			valueName = "Total active power";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
                    "kW",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(119, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(119, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(118, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(118, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			// The power-factor block resumes at 136/137 and continues to 142/143 for the total.
			valueName = "A phase power factor";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
                    "",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(137, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(137, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(136, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(136, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			valueName = "B phase power factor";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
                    "",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(139, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(139, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(138, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(138, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			valueName = "C phase power factor";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
                    "",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(141, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(141, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(140, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(140, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			valueName = "Total power factor";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
                    "",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(143, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(143, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(142, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(142, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			// The last value in this configuration, at register pair 144/145.
			valueName = "Grid frequency";
			config.ValueConfigs.AddValueConfig(modbusManager.Factory.CreateValueConfig(
					valueName,
                    "",
					"",
					ModbusValueType.FloatTwoRegisters,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[] {
						modbusManager.Factory.CreateByteAddressMapping(145, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(145, HighLow.Low),
						modbusManager.Factory.CreateByteAddressMapping(144, HighLow.High),
						modbusManager.Factory.CreateByteAddressMapping(144, HighLow.Low)
					},
					new IValueRefreshTime[0],
					250,
                    1.0,
                    ""
				)
			);

			// The configuration becomes visible through DeviceConfigs only here, after all 18
			// values are attached.
			modbusManager.DeviceConfigs.AddDeviceConfig(config);
		}

		/// <summary>
		/// Builds a channel-meter configuration. It adds device totals, then per-port values, then
		/// groups: one "Port" group per port, and a "Relays" group that becomes the default.
		/// channelCount selects the number of ports and adds a second packed-current value when
		/// above 4. newGeniusHardware adds a Status value per port. supportScaledValues switches
		/// most values to a smaller factor and a larger unit.
		/// </summary>
		private static void CreateInitialGeniusChannelConfigs(IModbusManager modbusManager,
			Guid configId, string configName, int channelCount, bool newGeniusHardware, bool supportScaledValues) {
			string valueName;
			var config = modbusManager.Factory.CreateDeviceConfig(configId, configName, 250);
			// Collects the names of values for the "Relays" group: the totals, each port's active
			// power, each port's status when present, and each relay.
			var channelAnchors = new List<string>();

			// The device totals start at register pair 4096/4097, listed higher register first,
			// like every four-byte value here.
			valueName = "Energy Total";
			config.ValueConfigs.AddValueConfig(
				modbusManager.Factory.CreateValueConfig(				// ReadValue = Channel 1 Voltage * Channel 1 Current * Duration.
					valueName,
					"Wh",
					"",
					ModbusValueType.Int32,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[]
					{
						modbusManager.Factory.CreateByteAddressMapping(4097, HighLow.High),     // Energy Total (High Byte)
						modbusManager.Factory.CreateByteAddressMapping(4097, HighLow.Low),      // Energy Total (Low Byte)
						modbusManager.Factory.CreateByteAddressMapping(4096, HighLow.High),     // Energy Total (High Byte)
						modbusManager.Factory.CreateByteAddressMapping(4096, HighLow.Low)       // Energy Total (Low Byte)
					},
					new IValueRefreshTime[0],								// There should be no watches on the total; it is not reset with its reset value and loses the update duration timestamp if it changes.
					250,
					supportScaledValues ? 0.001 : 1.0,
					supportScaledValues ? "kWh" : "Wh"
				));
			
			// Every total joins the "Relays" group, so that group shows device-wide values next to
			// each port's relay.
			channelAnchors.Add(valueName);
			
			// Total power at 4098/4099. With scaling its factor becomes 0.001 and its unit W
			// instead of mW.
			valueName = "Power Total";
			config.ValueConfigs.AddValueConfig(
				modbusManager.Factory.CreateValueConfig(				// ReadValue = Channel 1 Voltage * Channel 1 Current
					valueName,
					"mW",
					"",
					ModbusValueType.Int32,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[]
					{
						modbusManager.Factory.CreateByteAddressMapping(4099, HighLow.High),     // Power Total (High Byte)
						modbusManager.Factory.CreateByteAddressMapping(4099, HighLow.Low),      // Power Total (Low Byte)
						modbusManager.Factory.CreateByteAddressMapping(4098, HighLow.High),     // Power Total (High Byte)
						modbusManager.Factory.CreateByteAddressMapping(4098, HighLow.Low)       // Power Total (Low Byte)
					},
					new IValueRefreshTime[0],
					250,
					supportScaledValues ? 0.001 : 1.0,
					supportScaledValues ? "W" : "mW"
				));
			
			channelAnchors.Add(valueName);
			
			// One Int32 across registers 4100/4101 carries four currents, per the byte comments.
			// Scaling applies the 0.001 factor to the whole value.
			valueName = "Currents #1-4";
			config.ValueConfigs.AddValueConfig(
				modbusManager.Factory.CreateValueConfig(
					valueName,
					"mA",
					"",
					ModbusValueType.Int32,
					ModbusReadFunction.ReadHoldingRegisters,
					ModbusWriteFunction.Disable,
					180,
					new IByteAddressMapping[]{
						modbusManager.Factory.CreateByteAddressMapping(4101, HighLow.High),     // Current #4 / Current #3 (High Byte)
						modbusManager.Factory.CreateByteAddressMapping(4101, HighLow.Low),      // Current #4 / Current #3 (Low Byte)
						modbusManager.Factory.CreateByteAddressMapping(4100, HighLow.High),     // Current #2 / Current #1 (High Byte)
						modbusManager.Factory.CreateByteAddressMapping(4100, HighLow.Low)       // Current #2 / Current #1 (Low  Byte)
					},
					new IValueRefreshTime[0],
					250,
					supportScaledValues ? 0.001 : 1.0,
					supportScaledValues ? "A" : "mA"
				));
			
			channelAnchors.Add(valueName);
			
			// Only configurations with more than 4 channels get the second packed-current value at
			// 4102/4103. The 4-channel build skips it.
			if(channelCount > 4) {
				valueName = "Currents #5-8";
				config.ValueConfigs.AddValueConfig(
					modbusManager.Factory.CreateValueConfig(
						valueName,
						"mA",
						"",
						ModbusValueType.Int32,
						ModbusReadFunction.ReadHoldingRegisters,
						ModbusWriteFunction.Disable,
						180,
						new IByteAddressMapping[]{
							modbusManager.Factory.CreateByteAddressMapping(4103, HighLow.High),     // Current #8 / Current #7 (High Byte)
							modbusManager.Factory.CreateByteAddressMapping(4103, HighLow.Low),      // Current #8 / Current #7 (Low Byte)
							modbusManager.Factory.CreateByteAddressMapping(4102, HighLow.High),     // Current #6 / Current #5 (High Byte)
							modbusManager.Factory.CreateByteAddressMapping(4102, HighLow.Low)       // Current #6 / Current #5 (Low  Byte)
						},
						new IValueRefreshTime[0],
						250,
						supportScaledValues ? 0.001 : 1.0,
						supportScaledValues ? "A" : "mA"
					));
				
				channelAnchors.Add(valueName);
			}
			
			// Ports are numbered from 1, so value names such as "Voltage #3" match the names the
			// relay refresh times use below.
			for(int port = 1; port <= channelCount; ++port) {
				var portValueAnchors = new List<string>();
				// Each port's register block is shifted by 256. Port 1 uses 4352..4371, port 2
				// starts at 4608, and port 8 has offset 1792, so its voltage reads 6145 and 6144.
				int portByteOffset = (port - 1) * 256;
				// A zero-based index used only for the relay coil address. Port 1 maps to 8193,
				// and port 8 maps to 8200.
				int portIndex = port - 1;
				
				
				// Per-port values use consecutive register pairs from the port's base. Voltage
				// uses base+0/+1, current +2/+3, and so on up to status at +18/+19.
				valueName = "Voltage #" + port;
				config.ValueConfigs.AddValueConfig(
					modbusManager.Factory.CreateValueConfig(				// Value Name, Unit
						valueName,
						"mV",
						"",
						ModbusValueType.Int32,
						ModbusReadFunction.ReadHoldingRegisters,
						ModbusWriteFunction.Disable,
						180,
						new IByteAddressMapping[]{
							modbusManager.Factory.CreateByteAddressMapping(4353 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4353 + portByteOffset, HighLow.Low),
							modbusManager.Factory.CreateByteAddressMapping(4352 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4352 + portByteOffset, HighLow.Low)
						},
						new IValueRefreshTime[0],
						250,
						supportScaledValues ? 0.001 : 1.0,
						supportScaledValues ? "V" : "mV"
					));
				
				portValueAnchors.Add(valueName);
				
				valueName = "Current #" + port;
				config.ValueConfigs.AddValueConfig(
					modbusManager.Factory.CreateValueConfig(
						valueName,
						"mA",
						"",
						ModbusValueType.Int32,
						ModbusReadFunction.ReadHoldingRegisters,
						ModbusWriteFunction.Disable,
						180,
						new IByteAddressMapping[]{
							modbusManager.Factory.CreateByteAddressMapping(4355 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4355 + portByteOffset, HighLow.Low),
							modbusManager.Factory.CreateByteAddressMapping(4354 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4354 + portByteOffset, HighLow.Low)
						},
						new IValueRefreshTime[0],
						250,
						supportScaledValues ? 0.001 : 1.0,
						supportScaledValues ? "A" : "mA"
					));

				portValueAnchors.Add(valueName);

				// Phase keeps a factor of 1.0 and no scaled unit even when supportScaledValues is
				// true, as does the power factor below.
				valueName = "Phase #" + port;
				config.ValueConfigs.AddValueConfig(
					modbusManager.Factory.CreateValueConfig(
						valueName,
						"deg",
						"",
						ModbusValueType.Int32,
						ModbusReadFunction.ReadHoldingRegisters,
						ModbusWriteFunction.Disable,
						180,
						new IByteAddressMapping[]{
							modbusManager.Factory.CreateByteAddressMapping(4357 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4357 + portByteOffset, HighLow.Low),
							modbusManager.Factory.CreateByteAddressMapping(4356 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4356 + portByteOffset, HighLow.Low)
						},
						new IValueRefreshTime[0],
						250,
						1.0,
						""
					));
				
				portValueAnchors.Add(valueName);
				
				// Frequency is the only value scaled by 0.1, turning dHz into Hz when
				// supportScaledValues is true.
				valueName = "Frequency #" + port;
				config.ValueConfigs.AddValueConfig(
					modbusManager.Factory.CreateValueConfig(
						valueName,
						"dHz",
						"",
						ModbusValueType.Int32,
						ModbusReadFunction.ReadHoldingRegisters,
						ModbusWriteFunction.Disable,
						180,
						new IByteAddressMapping[]{
							modbusManager.Factory.CreateByteAddressMapping(4359 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4359 + portByteOffset, HighLow.Low),
							modbusManager.Factory.CreateByteAddressMapping(4358 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4358 + portByteOffset, HighLow.Low)
						},
						new IValueRefreshTime[0],
						250,
						supportScaledValues ? 0.1 : 1.0,
						supportScaledValues ? "Hz" : "dHz"
					));

				portValueAnchors.Add(valueName);

				valueName = "Power Active #" + port;
				config.ValueConfigs.AddValueConfig(
					modbusManager.Factory.CreateValueConfig(
						valueName,
						"mW",
						"",
						ModbusValueType.Int32,
						ModbusReadFunction.ReadHoldingRegisters,
						ModbusWriteFunction.Disable,
						180,
						new IByteAddressMapping[]{
							modbusManager.Factory.CreateByteAddressMapping(4361 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4361 + portByteOffset, HighLow.Low),
							modbusManager.Factory.CreateByteAddressMapping(4360 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4360 + portByteOffset, HighLow.Low)
						},
						new IValueRefreshTime[0],
						250,
						supportScaledValues ? 0.001 : 1.0,
						supportScaledValues ? "W" : "mW"
					));
				
				portValueAnchors.Add(valueName);
				// Active power is the one per-port measurement that also joins the "Relays" group.
				channelAnchors.Add(valueName);
				
				valueName = "Energy #" + port;
				config.ValueConfigs.AddValueConfig(
					modbusManager.Factory.CreateValueConfig(
						valueName,
						"Wh",
						"",
						ModbusValueType.Int32,
						ModbusReadFunction.ReadHoldingRegisters,
						ModbusWriteFunction.Disable,
						180,
						new IByteAddressMapping[]{
							modbusManager.Factory.CreateByteAddressMapping(4363 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4363 + portByteOffset, HighLow.Low),
							modbusManager.Factory.CreateByteAddressMapping(4362 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4362 + portByteOffset, HighLow.Low)
						},
						new IValueRefreshTime[0],
						250,
						supportScaledValues ? 0.001 : 1.0,
						supportScaledValues ? "kWh" : "Wh"
					));
				
				portValueAnchors.Add(valueName);

				valueName = "Power Reactive #" + port;
				config.ValueConfigs.AddValueConfig(
					modbusManager.Factory.CreateValueConfig(
						valueName,
						"mVar",
						"",
						ModbusValueType.Int32,
						ModbusReadFunction.ReadHoldingRegisters,
						ModbusWriteFunction.Disable,
						180,
						new IByteAddressMapping[]{
							modbusManager.Factory.CreateByteAddressMapping(4365 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4365 + portByteOffset, HighLow.Low),
							modbusManager.Factory.CreateByteAddressMapping(4364 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4364 + portByteOffset, HighLow.Low)
						},
						new IValueRefreshTime[0],
						250,
						supportScaledValues ? 0.001 : 1.0,
						supportScaledValues ? "Var" : "mVar"
					));
				
				portValueAnchors.Add(valueName);

				valueName = "Power Apparent #" + port;
				config.ValueConfigs.AddValueConfig(
					modbusManager.Factory.CreateValueConfig(
						valueName, 
						"mVA",
						"",
						ModbusValueType.Int32,
						ModbusReadFunction.ReadHoldingRegisters,
						ModbusWriteFunction.Disable,
						180,
						new IByteAddressMapping[]{
							modbusManager.Factory.CreateByteAddressMapping(4367 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4367 + portByteOffset, HighLow.Low),
							modbusManager.Factory.CreateByteAddressMapping(4366 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4366 + portByteOffset, HighLow.Low)
						},
						new IValueRefreshTime[0],
						250,
						supportScaledValues ? 0.001 : 1.0,
						supportScaledValues ? "VA" : "mVA"
					));
				
				portValueAnchors.Add(valueName);

				// Power factor uses register pair +16/+17 with a factor of 1.0 in both modes.
				valueName = "Power Factor #" + port;
				config.ValueConfigs.AddValueConfig(
					modbusManager.Factory.CreateValueConfig(
						valueName,
						"",
						"",
						ModbusValueType.Int32,
						ModbusReadFunction.ReadHoldingRegisters,
						ModbusWriteFunction.Disable,
						180,
						new IByteAddressMapping[]{
							modbusManager.Factory.CreateByteAddressMapping(4369 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4369 + portByteOffset, HighLow.Low),
							modbusManager.Factory.CreateByteAddressMapping(4368 + portByteOffset, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(4368 + portByteOffset, HighLow.Low)
						},
						new IValueRefreshTime[0],
						250,
						1.0,
						""
					));
				
				portValueAnchors.Add(valueName);
				
				// Status exists only for new hardware. Its name is also the first refresh-time
				// target of that port's relay, so the relay's refresh list below must follow the
				// same condition.
				if(newGeniusHardware) {
					valueName = "Status #" + port;
					config.ValueConfigs.AddValueConfig(
						modbusManager.Factory.CreateValueConfig(
							valueName,
							"",
							"",
							ModbusValueType.Int32,
							ModbusReadFunction.ReadHoldingRegisters,
							ModbusWriteFunction.Disable,
							180,
							new IByteAddressMapping[]{
								modbusManager.Factory.CreateByteAddressMapping(4371 + portByteOffset, HighLow.High),
								modbusManager.Factory.CreateByteAddressMapping(4371 + portByteOffset, HighLow.Low),
								modbusManager.Factory.CreateByteAddressMapping(4370 + portByteOffset, HighLow.High),
								modbusManager.Factory.CreateByteAddressMapping(4370 + portByteOffset, HighLow.Low)
							},
							new IValueRefreshTime[0],
							250,
							1.0,
							""
						));
					
					portValueAnchors.Add(valueName);
					channelAnchors.Add(valueName);
				}
				
				// The relay is the only writable value in these configurations. It reads with
				// ReadInputStatus, writes with WriteSingleCoil, and maps both bytes of the one
				// coil address 8193 + portIndex.
				valueName = "Relay #" + port;
				config.ValueConfigs.AddValueConfig(
					modbusManager.Factory.CreateValueConfig(
						valueName,
						"",
						"",
						ModbusValueType.Bool,									// ReadValue = If channel 1 state if UI is frequently queried -> need to read relays at measurement refresh intervall.
						ModbusReadFunction.ReadInputStatus,							// From UI its recommended to use inputs for reading since discreet outputs has been deprecated in later revisions of Modbus.
						ModbusWriteFunction.WriteSingleCoil,						// From UI its recommended to use inputs for reading since discreet outputs has been deprecated in later revisions of Modbus.
						180,
						new IByteAddressMapping[]{
							modbusManager.Factory.CreateByteAddressMapping(8193 + portIndex, HighLow.High),
							modbusManager.Factory.CreateByteAddressMapping(8193 + portIndex, HighLow.Low)
						},
						newGeniusHardware
							? new IValueRefreshTime[]{
								modbusManager.Factory.CreateValueRefreshTime("Status #" + port, 5000),
								modbusManager.Factory.CreateValueRefreshTime("Voltage #" + port, 5000),
								modbusManager.Factory.CreateValueRefreshTime("Power Active #" + port, 5000)
							}
							: new IValueRefreshTime[]{
								modbusManager.Factory.CreateValueRefreshTime("Power Active #" + port, 5000)
							},
						400,
						1.0,
						""
					));
				
				portValueAnchors.Add(valueName);
				// Adds the same string as valueName holds at this point, so the relay appears in
				// both its port group and the "Relays" group.
				channelAnchors.Add("Relay #" + port);
				
				// The group name is "Port" followed directly by the number, for example "Port3".
				// Its anchors keep creation order: voltage first and relay last.
				var portValueGroup = modbusManager.Factory.CreateValueConfigGroup(
					"Port" + port,
					portValueAnchors.ToArray());
				config.ValueConfigs.Groups.AddGroup(portValueGroup);
			}
			
			// Built after the loop, so the "Relays" group holds every total and each port's
			// entries. For 4 channels with new hardware that is 15 names: 3 totals plus 3 per
			// port.
			var channelValueGroup = modbusManager.Factory.CreateValueConfigGroup(
				"Relays",
				channelAnchors.ToArray());
			
			config.ValueConfigs.Groups.AddGroup(channelValueGroup);
			// The group is added before it becomes the default, and the default is set through its
			// Identifier, not its name.
			config.ValueConfigs.Groups.DefaultGroupIdentifier = channelValueGroup.Identifier;
			// For 4 channels with new hardware the configuration holds 47 values (3 totals plus 11
			// per port). For 8 channels it holds 92 (4 totals plus 88).
			modbusManager.DeviceConfigs.AddDeviceConfig(config);
		}
	}
}
