/*
 * Keeps a registry of RDM controller devices, keyed by DMX interface, and of RDM port devices,
 * keyed by a "controllerGuid-portIndex" string. Commands, enable and disable requests and status
 * queries are all routed by building that string and looking the port up. Handlers attached in the
 * constructor react to device-manager events: they update connected and discovered flags on
 * run-time model topology elements and re-enable RDM ports when a device comes back. Events from
 * each port engine are re-raised as this class's own events. Two locks guard the two dictionaries,
 * and controller teardown takes the controller lock before the port lock.
 */
using Autofac;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Dmx;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.RdmRequests;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torverex.Devices.Interfaces.Rdm {
    public class SympholightRdmManager : Torverex.Contracts.Rdm.IRdmAccessor, IDisposable {
        #region internal fields

        private readonly ILog _logger =
            LogManager.GetLogger(typeof(SympholightRdmManager));

        #endregion

        #region private fields

        /// <summary>
        /// Controller devices are added to this in AddControllerDevice, removed in
        /// RemoveControllerDevice and disposed together with it in Dispose.
        /// </summary>
        private readonly RdmManager _clusterController;
        private readonly IRdmRunTimeModel _rdmRunTimeModel;
        private readonly IDevicesManager _devicesManager;
        /// <summary>
        /// Keyed by interface object, so every lookup by controller Guid has to scan all the
        /// entries linearly.
        /// </summary>
        private readonly Dictionary<ITorverexDmxRdmInterface, RdmControllerDevice> _rdmControllerDevices =
            new Dictionary<ITorverexDmxRdmInterface, RdmControllerDevice>();
        /// <summary>
        /// Keys come from CreateUniquePortIdentifierString, so the same controller Guid and port
        /// index always map to the same entry.
        /// </summary>
        private readonly Dictionary<string, RdmPortDevice> _rdmPortDevices = new
            Dictionary<string, RdmPortDevice>();
        /// <summary>
        /// Both locks are taken one after the other, controller first, when controllers are torn
        /// down, because RemoveControllerDevice locks the ports while DisableControllerDevices
        /// already holds this lock.
        /// </summary>
        private readonly object _lockControllerDevices = new object();
        private readonly object _lockPortDevices = new object();
        private bool _isDisposed;

        private readonly RdmModelManager _rdmModelManager;

        /// <summary>
        /// Starts at int.MaxValue (2147483647) held as uint and only ever counts down through
        /// NextInternalPropertyId; Dispose resets it.
        /// </summary>
        private uint _nextInternalPropertyIdBase = int.MaxValue;
        #endregion

        #region constructor

        /// <summary>
        /// The handlers attached here stay attached until Dispose detaches them, so an instance
        /// that is never disposed keeps receiving device-manager events.
        /// </summary>
        public SympholightRdmManager(RdmModelManager rdmModelManager, IDevicesManager devicesManager) {
            _rdmRunTimeModel = rdmModelManager.RunTimeModel;
            _rdmModelManager = rdmModelManager;
            _devicesManager = devicesManager;
            // The cluster controller is built from the same model manager, so controllers and
            // ports work against the run-time model held in _rdmRunTimeModel.
            _clusterController = new RdmManager(rdmModelManager);

            _devicesManager.InterfacesChanged += OnManagedDevicesChanged;
            _devicesManager.EndpointDevicesChanged += OnEndpointDevicesChanged;
        }

        #endregion

        #region public properties

        public RdmModelManager ModelManager {
            get {
                return _rdmModelManager;
            }
        }

        #endregion

        #region internal properties

        /// <summary>
        /// Every read has a side effect: it returns the current value and then decrements it. The
        /// first read gives 2147483647, the next 2147483646, and so on; reading in a debugger or
        /// logger also uses up an id.
        /// </summary>
        internal UInt32 NextInternalPropertyId {
            get {
                var curr = _nextInternalPropertyIdBase;
                _nextInternalPropertyIdBase--;
                return curr;
            }
        }

        #endregion

        #region events

        public event EventHandler<RdmDeviceDiscoveryEventArgs> RdmDeviceDiscoveryEvent;
        public event EventHandler<RdmDeviceLostEventArgs> RdmDeviceLost;
        public event EventHandler<RdmRootDeviceRediscoveredEventArgs> RdmRootDeviceRediscovered;
        /// <summary>
        /// Raised by ChangePortEnabledState on a real disable and by SetControllerRdmStatus and
        /// SetPortRdmStatus whenever state is false.
        /// </summary>
        public event EventHandler<ValueEventArgs<RdmModelElementId>> RdmDisabled;
        /// <summary>
        /// Raised by <see cref="Clear"/> once every port and controller has been dropped.
        /// </summary>
        public event EventHandler RdmManagerCleared;

        #endregion

        #region	public methods

        /// <inheritdoc />
        public void OnPortDisabledRdm(string portIdentifier) {
            // An unknown identifier gives null, which DisablePortDevice ignores. Unlike
            // ChangePortEnabledState, this path does not raise RdmDisabled.
            var portDevice = FindPortDevice(portIdentifier);
            DisablePortDevice(portDevice);
        }

        public void OnPortEnabledRdm(string portIdentifier) {
            // An unknown identifier gives null, which EnablePortDevice ignores.
            EnablePortDevice(FindPortDevice(portIdentifier));
        }

		/// <inheritdoc />
		public void ScheduleCommand(Torverex.Contracts.Rdm.IRdmSenderId sender, Torverex.Contracts.Rdm.IRdmDeviceId target, Torverex.Contracts.Rdm.IRdmCommand command)
		{
			if (sender == null)
			{
				throw new ArgumentNullException(nameof(sender));
			}

			if (target == null)
			{
				throw new ArgumentNullException(nameof(target));
			}

			if (command == null)
			{
				throw new ArgumentNullException(nameof(command));
			}

			// A sender naming a port reaches just that port; a sender without a port fans out to
			// every port of its controller. If the port or controller is unknown, the command is
			// dropped without error.
			if (sender.PortId != null)
			{
				var port = FindPortDevice(CreateUniquePortIdentifierString(sender.ControllerId, sender.PortId.Value));
				port?.Engine?.ScheduleCustomCommand(target, command);
			}
			else
			{
				var controller = GetControllerDevice(sender.ControllerId);

				if (controller != null)
				{
					foreach (var portDevice in controller.Ports)
					{
						portDevice?.Engine?.ScheduleCustomCommand(target, command);
					}
				}
			}
		}

		/// <inheritdoc />
		public void ScheduleCommand(Torverex.Contracts.Rdm.IRdmDeviceId target, Torverex.Contracts.Rdm.IRdmCommand command)
		{
			if (target == null)
			{
				throw new ArgumentNullException(nameof(target));
			}

			if (command == null)
			{
				throw new ArgumentNullException(nameof(command));
			}

			// The command is broadcast to every registered port, and the port lock is held while
			// each engine queues it.
			lock (_lockPortDevices)
			{
				foreach (var portDevice in _rdmPortDevices.Values)
				{
					portDevice?.Engine?.ScheduleCustomCommand(target, command);
				}
			}
		}

		/// <inheritdoc />
		public IList<byte> GetPortIndicesForController(Guid controllerId) {
            // The index counts only outputs of master-bus type, numbered in order. For outputs
            // [master, other, master] the result is [0, 1], not [0, 2]. Only the first interface
            // with a matching Guid is used; if none matches, the list is empty.
            var managedInterfaces = _devicesManager.GetInterfaces();

            IList<byte> ret = new List<byte>();

            foreach (var managedInterface in managedInterfaces) {
                if (!managedInterface.SystemDeviceID.Equals(controllerId)) {
                    continue;
                }

                byte portIndex = 0;
                foreach (var dmxOutput in managedInterface.SystemDevice.FindDmxOutputs()) {
                    if (dmxOutput.Descriptor.Type != DmxMasterBusInterface.Type) {
                        continue;
                    }

                    ret.Add(portIndex);
                    portIndex++;
                }

                return ret;
            }


            return ret;
        }

		/// <inheritdoc />
		public bool IsPortEnabled(Guid controllerId, byte portIndex) {
            var portDevice = FindPortDevice(CreateUniquePortIdentifierString(controllerId, portIndex));

            // An unregistered port reports false, the same as a disabled one.
            return portDevice != null && portDevice.IsEnabled;
        }

		/// <inheritdoc />
		public bool ChangePortEnabledState(Guid controllerId, byte portIndex, bool enablePort) {
            // Returns false only when the port is unknown; it returns true even when nothing had
            // to change.
            var portDevice = FindPortDevice(CreateUniquePortIdentifierString(controllerId, portIndex));

            if (portDevice == null) {
                return false;
            }

            var currentState = portDevice.IsEnabled;

            // Nothing happens when the port is already in the requested state, so RdmDisabled is
            // raised only on a real enabled-to-disabled change.
            if (enablePort != currentState) {
                if (enablePort) {
                    EnablePortDevice(portDevice);
                } else {
                    DisablePortDevice(portDevice);
                    var portId = new RdmModelElementId(controllerId, RdmModelElementTarget.Port)
                                 { PortId = portIndex };

                    RaiseRdmDisabled( new ValueEventArgs<RdmModelElementId>(portId));
                }
            }

            return true;
        }

		/// <inheritdoc />
		public void DoInstantRequest(RdmParameterId pid, RdmModelElementId id) {

            // Controller-level ids have no port, so instant requests for them are ignored.
            if (id.PortId == null)
                return;

            // Only the port lookup is null-guarded; the engine of a found port is used directly.
            FindPortDevice(CreateUniquePortIdentifierString(id.ControllerGuid, id.PortId.Value))?.Engine.ScheduleCustomCommand(
                new RdmInstantRequest(pid, id));
        }

		/// <inheritdoc />
		public void DoInstantSensorValueRequest(RdmParameterId pid, RdmModelElementId id, byte sensorIndex) {
            if(id.PortId == null)
                return;

            FindPortDevice(CreateUniquePortIdentifierString(id.ControllerGuid, id.PortId.Value))?.Engine.ScheduleCustomCommand(
                new RdmInstantSensorValueRequest(pid, id, sensorIndex));
        }

		/// <inheritdoc />
		public void Clear() {

            // Ports are dropped before controllers, so RemoveControllerDevice then finds no port
            // entries left to dispose. The cleared event fires only after both steps.
            DisablePortDevices();
            DisableControllerDevices();

            RdmManagerCleared?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public void SetControllerRdmStatus(Guid controllerId, bool state) {
            // Only controllers registered through AddControllerDevice are found. The RDM-enabled
            // attribute is written on every DMX output of the device, master-bus or not.
            var brisaBexler = GetBrisaBexlerByGuid(controllerId);

            var outputs = brisaBexler?.Device.FindDmxOutputs();

            if (outputs != null) {
                foreach (var dmxOutput in outputs) {
                    dmxOutput.SetAttributeValue(DmxMasterBusInterface.AttributeIsRdmEnabled, state);
                }
            }


            // RdmDisabled is raised even if the controller was unknown and no attribute was
            // written.
            if (!state) {
                RdmModelElementId rdmId =
                    new RdmModelElementId(controllerId, RdmModelElementTarget.Controller);
                RaiseRdmDisabled(new ValueEventArgs<RdmModelElementId>(rdmId));
            }
        }

		/// <inheritdoc />
		public void SetPortRdmStatus(Guid controllerId, byte portId, bool state) {
            var brisaBexler = GetBrisaBexlerByGuid(controllerId);

            var outputs = brisaBexler?.Device.FindDmxOutputs();

            // portId is used as a position in the full DMX output list, not among master-bus
            // outputs only.
            var accessor = outputs?[portId].GetAttribute(DmxMasterBusInterface.AttributeIsRdmEnabled);

            accessor?.SetValueForceUpdate(state);

            if (!state) {
                var rdmId =
                    new RdmModelElementId(controllerId, RdmModelElementTarget.Port) { PortId = portId };
                RaiseRdmDisabled(new ValueEventArgs<RdmModelElementId>(rdmId));
            }
        }

		/// <inheritdoc />
		public bool?[] GetControllerRdmStatus(Guid controllerGuid) {
            var brisaBexler = GetBrisaBexlerByGuid(controllerGuid);

            if (brisaBexler == null)
                return null;

            // No status is reported for a controller whose live interface is unavailable or
            // offline; null also covers an unknown controller.
            if (!brisaBexler.LiveInterface.IsAvailable || !brisaBexler.LiveInterface.IsOnline)
                return null;

            return TriggerPortsRdmStatusGet(brisaBexler);
        }

		/// <inheritdoc />
		public bool? GetPortRdmStatus(Guid controllerGuid, int portId) {
            var brisaBexler = GetBrisaBexlerByGuid(controllerGuid);

            if (brisaBexler == null)
                return null;

            if (!brisaBexler.LiveInterface.IsAvailable || !brisaBexler.LiveInterface.IsOnline)
                return null;

            return TriggerPortRdmStatusGet(brisaBexler, portId);
        }

		/// <inheritdoc />
		public ITorverexDmxRdmInterface GetBrisaBexlerBySystemDevice(ISystemDevice device) {
            if (device == null)
                return null;

            return GetBrisaBexlerByGuid(device.ID);
        }

		/// <inheritdoc />
		public ITorverexDmxRdmInterface GetBrisaBexlerByGuid(Guid controllerId) {
            // Linear scan comparing each interface's device ID; the first match wins.
            lock (_lockControllerDevices) {
                foreach (var dmxInterface in _rdmControllerDevices.Keys) {
                    if (Equals(dmxInterface.Device.ID, controllerId)) {
                        return dmxInterface;
                    }
                }
            }

            return null;
        }

        #endregion

        #region	protected methods

        /// <summary>
        /// Virtual, so a subclass can intercept every RdmDisabled notification raised by this
        /// class.
        /// </summary>
        protected virtual void RaiseRdmDisabled(ValueEventArgs<RdmModelElementId> e) {
            RdmDisabled?.Invoke(this, e);
        }

        #endregion

        #region internal methods

		/// <summary>
		/// Returns null when no port is registered under the identifier.
		/// </summary>
		internal RdmPortDevice FindPortDevice( string portIdentifier )
        {
			RdmPortDevice portDevice;

			lock ( _lockPortDevices )
			{
				_rdmPortDevices.TryGetValue( portIdentifier, out portDevice );
			}

			return portDevice;
		}

        /// <summary>
        /// A fresh controller device is built on every call. The cluster Contains check and the
        /// dictionary key check stop repeat registration. When the interface is already a key, the
        /// new instance is not stored and IsConnectedChanged is not subscribed again, so the
        /// handler is attached at most once per interface.
        /// </summary>
        internal void AddControllerDevice(TorverexDmxRdmInterface dmxInterface) {
            if (dmxInterface != null) {
                lock (_lockControllerDevices) {
                    var rdmControllerDevice = new SympholightRdmControllerDevice(_clusterController, dmxInterface, dmxInterface.Device.ID);

                    if (!_clusterController.Controller.Contains(rdmControllerDevice)) {
                        _clusterController.AddController(rdmControllerDevice);
                    }

                    if (!_rdmControllerDevices.ContainsKey(rdmControllerDevice.DmxInterface)) {
                        _rdmControllerDevices.Add(rdmControllerDevice.DmxInterface, rdmControllerDevice);

                        // Only managed ENet live interfaces raise connection changes; other
                        // interfaces register without reconnect handling.
                        if (dmxInterface.LiveInterface is IManagedENetInterface managedInterface) {
                            managedInterface.IsConnectedChanged += OnLiveInterface_IsConnectedChanged;
                        }
                    }
                }
            } else {
                _logger.Error("liveInterface is null where it should not be!");
            }
        }

        internal void RemoveControllerDevice(ITorverexDmxRdmInterface dmxRdmInterface) {
            if (dmxRdmInterface != null) {
                RdmControllerDevice rdmControllerDevice;
                // Removal from the dictionary happens under the lock. Removing the device from the
                // cluster and disposing it happen outside the lock.
                lock (_lockControllerDevices) {
                    if (_rdmControllerDevices.TryGetValue(dmxRdmInterface, out rdmControllerDevice)) {
                        _rdmControllerDevices.Remove(dmxRdmInterface);
                    }
                }

                if (rdmControllerDevice != null) {
                    _clusterController.RemoveController(rdmControllerDevice);
                    rdmControllerDevice.Dispose();
                }

                // Each output's port entry is found again by its identifier. Outputs without a
                // usable index, or without a registered port, are skipped.
                foreach (var dmxMasterBusInterface in dmxRdmInterface.Device.FindDmxOutputs()) {
                    var uniqueMasterIdentifier = CreateUniquePortIdentifierString(dmxMasterBusInterface);

                    if (string.IsNullOrEmpty(uniqueMasterIdentifier)) {
                        continue;
                    }

                    var rdmPortDevice = FindPortDevice(uniqueMasterIdentifier);

                    if (rdmPortDevice == null) {
                        continue;
                    }

                    // Handlers are detached before Dispose, so the disposed engine no longer
                    // reaches this manager's events.
                    UnSubscribeRdmPortsEvents( rdmPortDevice );

                    rdmPortDevice.Dispose();

                    lock (_lockPortDevices) {
                        _rdmPortDevices.Remove(uniqueMasterIdentifier);
                    }
                }

                // Mirrors the subscription made in AddControllerDevice.
                if (dmxRdmInterface.LiveInterface is IManagedENetInterface liveInterface) {
                    liveInterface.IsConnectedChanged -= OnLiveInterface_IsConnectedChanged;
                }
            }
        }

        internal RdmControllerDevice GetControllerDevice(Guid controllerId) {
            lock (_lockControllerDevices) {
                foreach (var keyValuePair in _rdmControllerDevices) {
                    // Matches on the controller device's own Guid, not on the interface's device
                    // ID as GetBrisaBexlerByGuid does.
                    if (Equals(keyValuePair.Value.Guid, controllerId)) {
                        return keyValuePair.Value;
                    }
                }
            }

            return null;
        }

        internal RdmControllerDevice GetControllerDevice(ITorverexDmxRdmInterface dmxRdmInterface) {
            RdmControllerDevice ret;
            lock (_lockControllerDevices) {
                _rdmControllerDevices.TryGetValue(dmxRdmInterface, out ret);
            }

            return ret;
        }

        internal bool AddPortDevice(string portIdentifier, RdmPortDevice rdmPortDevice) {
            // Rejects a null device or an empty identifier. A duplicate identifier is also
            // rejected and leaves the existing port in place.
            if (rdmPortDevice == null || string.IsNullOrEmpty(portIdentifier)) {
                return false;
            }

            lock (_lockPortDevices) {
                if (_rdmPortDevices.ContainsKey(portIdentifier)) {
                    return false;
                }

                _rdmPortDevices.Add(portIdentifier, rdmPortDevice);
            }

            // Subscription happens after the lock is released and only on success, so each
            // registered port is subscribed exactly once.
            SubscribeRdmPortsEvents(rdmPortDevice);

            return true;
        }

        #endregion

        #region	private methods

        /// <summary>
        /// Order: the port is disabled first, then its run-time model data is cleared, then it and
        /// its descendants are marked undiscovered and the controller's discovered flag is
        /// recomputed.
        /// </summary>
        private void DisablePortDevice(RdmPortDevice rdmPortDevice) {
            if (rdmPortDevice != null) {
                rdmPortDevice.Disable();


                // Rebuilds the port's topology id from its controller Guid and port index, the
                // same id shape that SetPortDiscoveeredState uses.
                var portId = new RdmModelElementId(rdmPortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.Port);
                portId.PortId = rdmPortDevice.PortId;

                var port = _rdmRunTimeModel?.GetTopologyElement(portId);

                if (port != null) {
                    _rdmRunTimeModel?.ClearForTopologyElement(port);
                }

                SetPortDiscoveeredState(rdmPortDevice, false);
            }
        }

        private static void EnablePortDevice(RdmPortDevice rdmPortDevice) {
            if (rdmPortDevice != null) {
                rdmPortDevice.Enable();
            }
        }

        /// <summary>
        /// Only a reconnect (NewValue true) is acted on, by re-enabling the RDM ports of the
        /// managed interface. Disconnects are ignored here.
        /// </summary>
        private void OnLiveInterface_IsConnectedChanged(object obj, ValueChangedEventArgs<bool> eventArgs) {
            if (obj is ILiveDevice liveDevice) {
                var currentState = eventArgs.NewValue;

                // The managed interface is looked up through the live device's owner; a device
                // without an owner is ignored.
                var managedInterface = liveDevice.Owner?.GetManagedInterface(liveDevice);
                
                if (managedInterface != null) {
                    if (currentState) {
                        OnManagedDeviceAdd(managedInterface);
                    }
                }
            }
        }

        private static string CreateUniquePortIdentifierString(IBusInterface busInterface) {
            if (busInterface == null) { return null; }

            // An index of -1 or above 255 gives null. This guard lets the cast to byte below keep
            // the value unchanged, e.g. index 3 gives byte 3.
            var index = busInterface.GetDmxOutputIndex();
            if (index == -1 || index > byte.MaxValue) {
                return null;
            }

            return CreateUniquePortIdentifierString(busInterface.Device.ID, (byte)index);
        }

        internal static string CreateUniquePortIdentifierString(Guid deviceGuid, byte portIndex) {
            // The Guid is formatted in its default hyphenated form, so port 2 of a controller
            // gives "<guid>-2". Any string built another way will not match a key.
            return String.Format("{0}-{1}", deviceGuid, portIndex);
        }

        private void SetPortDiscoveeredState(RdmPortDevice port, bool discovered) {
            var portId = new RdmModelElementId(port.RdmControllerDevice.Guid, RdmModelElementTarget.Port){PortId = port.PortId};
            var portTopoEl = ModelManager.RunTimeModel.GetTopologyElement(portId);

            if (portTopoEl != null) {
                portTopoEl.IsCurrentlyDiscovered = discovered;

                // Going undiscovered also clears the flag on the port's children and
                // grandchildren; going discovered sets only the port itself.
                if (!discovered) {
                    foreach (var child in portTopoEl.ReadOnlyChildrenCollection.Values) {
                        child.IsCurrentlyDiscovered = false;
                        foreach (var child1 in child.ReadOnlyChildrenCollection.Values) {
                            child1.IsCurrentlyDiscovered = false;
                        }
                    }
                }
            }

            // After a port changes, the controller's flag is recomputed from all of its port
            // children.
            var controllerId = portId.GetParentId();

            var controllerTopoEl = ModelManager.RunTimeModel.GetTopologyElement(controllerId);

            if (controllerTopoEl != null) {
                ushort discoveredPorts = 0;

                // The loop stops at the first discovered port, so the count is only ever 0 or 1.
                // The controller counts as discovered when any port is.
                foreach (var child in controllerTopoEl.ReadOnlyChildrenCollection.Values) {
                    if (child.Id.TargetModelElement == RdmModelElementTarget.Port && child.IsCurrentlyDiscovered) {
                        discoveredPorts++;
                        break;
                    }
                }

                controllerTopoEl.IsCurrentlyDiscovered = discoveredPorts > 0;
            }
        }

        private void DisableControllerDevices() {
            lock (_lockControllerDevices) {
                // A copy of the keys is iterated because RemoveControllerDevice removes entries
                // from the dictionary during the loop. It takes the same lock again, which Monitor
                // allows on the same thread.
                foreach (var kvp in new List<ITorverexDmxRdmInterface>(_rdmControllerDevices.Keys)) {
                    RemoveControllerDevice(kvp);
                }

                _rdmControllerDevices.Clear();
            }
        }

        private void DisablePortDevices() {
            lock (_lockPortDevices) {
                // Ports are disabled and their handlers detached, but they are not disposed on
                // this path.
                foreach (var portDevice in _rdmPortDevices.Values) {
                    if (portDevice != null) {
                        UnSubscribeRdmPortsEvents(portDevice);
                        portDevice.Disable();
                    }
                }
                _rdmPortDevices.Clear();
            }
        }

        private bool?[] TriggerPortsRdmStatusGet(ITorverexDmxRdmInterface rdmInterface) {
            var outputs = rdmInterface.Device.FindDmxOutputs();
            // One entry per DMX output. An entry stays null when the output has no RDM-enabled
            // attribute, or when its index is at or beyond the controller's port count.
            bool?[] ret = new bool?[outputs.Count];

            var rdmController = GetControllerDevice(rdmInterface);

            if (rdmController != null) {
                for (int i = 0; i < outputs.Count; i++) {
                    if (outputs[i].Attributes.Any(a => a.Descriptor == DmxMasterBusInterface.AttributeIsRdmEnabled) && i < rdmController.Ports.Count) {
                        // Assumes the controller's Ports are in output order. For example, with
                        // four outputs and two ports, entries 2 and 3 stay null.
                        var port = rdmController.Ports.ElementAt(i);
                        ret[i] = port.IsEnabled;
                    }
                }
            }

            return ret;
        }

        private bool? TriggerPortRdmStatusGet(ITorverexDmxRdmInterface rdmInterface, int port) {
            var rdmController = GetControllerDevice(rdmInterface);

            // Returns null unless the index is within both the port collection and the output list
            // and the output has the RDM-enabled attribute.
            if (rdmController != null && port < rdmController.Ports.Count) {
                var outputs = rdmInterface.Device.FindDmxOutputs();

                if (port < outputs.Count) {
                    if (outputs[port].Attributes.Any(a => a.Descriptor == DmxMasterBusInterface.AttributeIsRdmEnabled)) {
                        var portDevice = rdmController.Ports.ElementAt(port);

                        return portDevice.IsEnabled;
                    }
                }
            }

            return null;
        }

        private void OnManagedDevicesChanged(object obj, ListChangedEventArgs<IManagedDevice> e) {
            // Only a Clear action is handled, and its NewItems are treated as the full current set
            // of interfaces.
            if (e.Action == ListAction.Clear) {
                foreach (var device in e.NewItems) {
                    if (device != null) {
                        var foundLive = device.LiveDevice != null;

                        var rdmRootElementId = new RdmModelElementId(device.SystemDeviceID, RdmModelElementTarget.Controller);
                        var rdmRootElement = ModelManager.RunTimeModel.GetTopologyElement(rdmRootElementId);

                        if (rdmRootElement != null) {
                            // The controller element and its ports follow whether a live device
                            // exists. When none does, the disconnected state also goes two levels
                            // further down.
                            rdmRootElement.IsConnected = foundLive;

                            foreach (var child in rdmRootElement.ReadOnlyChildrenCollection.Values) {
                                child.IsConnected = foundLive;

                                if (!foundLive) {
                                    foreach (var child1 in child.ReadOnlyChildrenCollection.Values) {
                                        child1.IsConnected = false;
                                        foreach (var child2 in child1.ReadOnlyChildrenCollection.Values) {
                                            child2.IsConnected = false;
                                        }
                                    }
                                }
                            }
                        }

                        // A device that is still live gets its RDM-enabled ports re-enabled.
                        if (foundLive) {
                            OnManagedDeviceAdd(device);
                        }
                    }
                }
            }
        }

        private void OnEndpointDevicesChanged(object obj, ListChangedEventArgs<IManagedDevice> e) {
            switch (e.Action) {
                case ListAction.Add:
                    foreach (var device in e.NewItems) {
                        // Only endpoints whose live device implements IRdmLiveDevice are tracked;
                        // others get no change handler and no connected flag.
                        if (device.LiveDevice is IRdmLiveDevice liveDevice) {
                            device.LiveDeviceChanged += OnLiveDeviceChanged;
                            OnLiveChanged(liveDevice, true);
                        }
                    }
                    break;
                case ListAction.Remove:
                    // Detaching a handler that was never attached has no effect, so endpoints
                    // skipped on Add are safe to process here.
                    foreach (var device in e.OldItems) {
                        device.LiveDeviceChanged -= OnLiveDeviceChanged;
                    }
                    break;
                case ListAction.Clear:
                    foreach (var device in e.NewItems) {
                        device.LiveDeviceChanged -= OnLiveDeviceChanged;
                    }
                    break;
            }
        }

        private void OnLiveDeviceChanged(object obj, ValueChangedEventArgs<ILiveDevice> eventArgs) {
            // Only a change from a live device to none is handled, by marking the element
            // disconnected. A new live device arriving does not set it connected here.
            if (eventArgs.NewValue == null && eventArgs.OldValue != null) {
                if (eventArgs.OldValue is IRdmLiveDevice oldLive) {
                    OnLiveChanged(oldLive, false);
                }
            }
        }

        private void OnLiveChanged(IRdmLiveDevice anetImpl, bool isOnline) {
            // A live device without an RDM element id, or whose element is not in the run-time
            // model, is left alone.
            var rioRdmElementId = anetImpl.GetRdmElementGuid();
            if (rioRdmElementId != null) {
                var rioTopoElement = ModelManager.RunTimeModel.GetTopologyElement(rioRdmElementId.Value);
                if (rioTopoElement != null) {
                    rioTopoElement.IsConnected = isOnline;
                }
            }
        }

        private void SubscribeRdmPortsEvents(RdmPortDevice port) {
            port.Engine.RdmDeviceDiscoveryEvent += PortRdmDeviceDiscoveryHandler;
            port.Engine.RdmDeviceLost += PortRdmDeviceLostHandler;
            port.Engine.RdmRootDeviceRediscovered += PortRdmRootDeviceRediscoveredHandler;
        }

        private void UnSubscribeRdmPortsEvents(RdmPortDevice port) {
            port.Engine.RdmDeviceDiscoveryEvent -= PortRdmDeviceDiscoveryHandler;
            port.Engine.RdmDeviceLost -= PortRdmDeviceLostHandler;
            port.Engine.RdmRootDeviceRediscovered -= PortRdmRootDeviceRediscoveredHandler;
        }

        private void OnManagedDeviceAdd(IManagedDevice manageddevice) {
            if (manageddevice == null) {
                throw new ArgumentNullException(nameof(manageddevice));
            }

            var systemDevice = manageddevice.SystemDevice;

            if (systemDevice != null) {
                var dmxOutputs = systemDevice.FindDmxOutputs();
                foreach (var dmxOutput in dmxOutputs) {
                    // Only outputs that carry the RDM-enabled attribute with the value true are
                    // re-enabled; ports that are not registered are skipped.
                    if (dmxOutput.TryGetAttributeValue(DmxMasterBusInterface.AttributeIsRdmEnabled, out bool isRdmEnabled)) {
                        if (isRdmEnabled) {
                            var uniquePortString = CreateUniquePortIdentifierString(dmxOutput);
                            var port = FindPortDevice(uniquePortString);

                            if (port != null) {
                                port.Enable();
                            }
                        }
                    }
                }
            }
        }

        private void PortRdmDeviceLostHandler(object obj, RdmDeviceLostEventArgs e) {
            RdmDeviceLost?.Invoke(this, e);
        }

        private void PortRdmDeviceDiscoveryHandler(object obj, RdmDeviceDiscoveryEventArgs e) {
            // Listeners are notified before the topology update. A DiscoveryStarted event marks
            // the port as discovered, and any other event type marks it undiscovered.
            RdmDeviceDiscoveryEvent?.Invoke(this, e);

            if (e.Port != null) {
                SetPortDiscoveeredState(e.Port, e.EventType == RdmDeviceDiscoveryEventType.DiscoveryStarted);
            }
        }

        private void PortRdmRootDeviceRediscoveredHandler(object obj, RdmRootDeviceRediscoveredEventArgs e) {
            RdmRootDeviceRediscovered?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// A second call does nothing. Controllers are removed first, which also disposes their
        /// ports. Any ports still left are then disabled, the device-manager handlers are detached,
        /// and the cluster controller is disposed last.
        /// </summary>
        public void Dispose() {
            if (!_isDisposed) {
                _isDisposed = true;

                _nextInternalPropertyIdBase = int.MaxValue;

                DisableControllerDevices();
                DisablePortDevices();

                _devicesManager.InterfacesChanged -= OnManagedDevicesChanged;
                _devicesManager.EndpointDevicesChanged -= OnEndpointDevicesChanged;

                _clusterController.Dispose();
            }
        }
    }
}
