/*
 * Tracks, per DMX output port of one controller device, which RDM devices are connected and which
 * ports run in ePix mode, and leaves the actual DMX output to subclasses. The constructor sizes
 * the per-port arrays from the device's DMX outputs, reads each port's mode, and then subscribes
 * to the RDM manager's discovery, loss, rediscovery and disable events. Each handler ignores
 * events for other controllers, updates the per-port dictionaries and raises
 * ConnectedRdmDevicesChanged where it adds, removes or reports a device. Dispose runs the subclass
 * cleanup and detaches those handlers once.
 */
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Configuration.Accessors;

namespace Torverex.Devices.Interfaces.Rdm.Common.Dmx
{
    using Torverex.Contracts.Internal.Common;
    using Torverex.Devices.Configuration;
    using Torverex.Devices.DeviceManagement;
    using Torverex.Devices.Interfaces.Dmx;
    using Torverex.Devices.Interfaces.Dmx.Topology;
    using Torverex.Devices.Rdm.Enum;
    using Torverex.Devices.Rdm.Logic;
    using Torverex.Devices.Rdm.Logic.Args;
    using Torverex.Devices.Rdm.Model;

    internal abstract class RdmDmxInterface : IDmxInterface, IFunctionalInterface, IDisposable
    {
        /************************************ Member variables ************************************/

        protected readonly SympholightRdmManager m_rdmManager;                 ///< The sympholight rdm manager that is responsible for the interface
        /// <summary>
        /// ePix flag per port index. Entries start false and are set only by
        /// UpdatePortTypeFromBusInterface.
        /// </summary>
        private readonly bool[] m_epixPorts;                                    ///< The port mode per port, if it is ePix or not
        /// <summary>
        /// Per-port map from identifier to device info. Each slot stays null until a discovery
        /// event for that port creates it, and the loss and rediscovery handlers leave a null slot
        /// untouched.
        /// </summary>
        private readonly Dictionary<RdmIdentifier, RdmDeviceInfo>[] m_connectedDevices; ///< The connected devices per port
        private Boolean m_disposed;                                             ///< A flag saying if the interface has been disposed or not
        private readonly LiveDevice m_liveDevice;                               ///< The live device containing ths interface functionality
        private readonly ISystemDevice m_systemDevice;                          ///< The system device containing information about the functionality
        /// <summary>
        /// Count of DMX outputs found at construction. It sizes both per-port arrays and bounds the
        /// port indices in the handlers.
        /// </summary>
        private readonly Int32 m_numPorts;                                      ///< The number of ports on the device

        /********************************* End of Member variables ********************************/

        /// <summary>Ctor.</summary>
        protected RdmDmxInterface(ISystemDevice systemDevice, LiveDevice liveDevice, SympholightRdmManager rdmManager)
        {
            m_systemDevice = systemDevice;
            m_liveDevice = liveDevice;
            m_rdmManager = rdmManager;

            BusInterface[] rdmEnabledPorts = SystemModelDmxExtensionMethods.FindDmxOutputs(systemDevice).ToArray();
            m_numPorts = rdmEnabledPorts.Length;
            // NumPorts reads m_numPorts, so the count must be stored before the arrays are sized
            // from it.
            m_connectedDevices = new Dictionary<RdmIdentifier, RdmDeviceInfo>[NumPorts];
            m_epixPorts = new Boolean[NumPorts];

            // Runs after the arrays exist because each call bounds-checks the output index against
            // m_epixPorts. An output whose index falls outside the array keeps its flag false.
            foreach (BusInterface rdmPort in rdmEnabledPorts)
                UpdatePortTypeFromBusInterface(rdmPort);

            // Subscribed last, once the per-port arrays exist, since every handler indexes them.
            rdmManager.RdmDeviceDiscoveryEvent += OnRdmDeviceDiscovery;
            rdmManager.RdmDeviceLost += OnRdmDeviceLost;
            rdmManager.RdmRootDeviceRediscovered += OnRdmRootDeviceRediscovered;
            rdmManager.RdmDisabled += OnRdmDisabled;
        }

        public void Dispose()
        {
            // The flag makes repeated calls a no-op, so OnDisposing runs at most once.
            if (!m_disposed)
            {
                m_disposed = true;

                // Subclass cleanup runs while the manager handlers are still attached.
                OnDisposing();

                m_rdmManager.RdmDeviceDiscoveryEvent -= OnRdmDeviceDiscovery;
                m_rdmManager.RdmDeviceLost -= OnRdmDeviceLost;
                m_rdmManager.RdmRootDeviceRediscovered -= OnRdmRootDeviceRediscovered;
                m_rdmManager.RdmDisabled -= OnRdmDisabled;
            }
        }

        public abstract RdmUniqueId UniqueId { get; }

        public LiveDevice LiveInterface
        {
            get { return m_liveDevice; }
        }

        public ISystemDevice Device
        {
            get { return m_systemDevice; }
        }

        public Int32 NumPorts
        {
            get { return m_numPorts; }
        }

        protected abstract void OnDisposing();

        public abstract void SetDefaultDmxData(Byte[][] dmxData);

        public abstract bool ScheduleUpdate(Byte[][] dmxData, Byte[] startBytes, Int64 outputTime, UInt32 frameId, Int32[] portMapping);

        /// <summary>
        /// Returns a copy of the port's devices, so later discovery or loss events do not change a
        /// list already handed out.
        /// </summary>
        public ReadOnlyCollection<RdmDeviceInfo> GetConnectedDevices(Int32 portId)
        {
            if (portId < m_connectedDevices.Length && m_connectedDevices[portId] != null)
                return new List<RdmDeviceInfo>(m_connectedDevices[portId].Values).AsReadOnly();

            // Gives an empty list for a port index past the last port or for a port that has had
            // no discovery yet.
            return new ReadOnlyCollection<RdmDeviceInfo>(new List<RdmDeviceInfo>());
        }

        public bool IsEpixPort(Int32 portIndex)
        {
            // Any index outside 0 to NumPorts-1 reads as non-ePix instead of throwing.
            return portIndex >= 0 && portIndex < m_epixPorts.Length && m_epixPorts[portIndex];
        }

        public void UpdatePortTypeFromBusInterface(BusInterface port)
        {
            if (port == null)
                return;

            // The slot comes from the bus interface's own output index, not from its position in
            // the output list.
            Int32 num = SystemModelDmxExtensionMethods.GetDmxOutputIndex(port);

            if (num < 0 || num >= m_epixPorts.Length)
                return;

            DmxOutputMode dmxOutputMode;

            // The flag is true only when the attribute exists and equals Epix. A missing attribute
            // or any other mode clears a flag that was set before, so calling this again after a
            // configuration change updates the port.
            m_epixPorts[num] = port.TryGetAttributeValue(DmxMasterBusInterface.AttributeEpix, out dmxOutputMode) && dmxOutputMode == DmxOutputMode.Epix;
        }

        public abstract void ApplyPortSettings(RdmModelElementPort rdmPort);

        public abstract void UpdateFromBusInterface(AttributeAccessorBase attribute);

        public virtual void FinalizeUpdates(Int64 outputTime, UInt32 frameId)
        {
        }

        public virtual void TakeScreenshot(Int32 index)
        {
        }

        public event EventHandler<ConnectedRdmDevicesChangedEventArgs> ConnectedRdmDevicesChanged;

        public event EventHandler<DmxDataReceivedEventArgs> DmxDataReceived;

        public event EventHandler<InterfaceStateChangedEventArgs> InterfaceStateChanged;

        public event EventHandler<DmxOfflineDataPreparedEventArgs> DmxOfflineDataPrepared;

        ///<summary>Raises the InterfaceStateChanged-event</summary>
        ///<param name="eventArgs">The event parameters</param>
        protected virtual void OnInterfaceStateChanged(InterfaceStateChangedEventArgs eventArgs)
        {
            // Raises nothing when no handler is attached.
            if (InterfaceStateChanged != null)
                InterfaceStateChanged(this, eventArgs);
        }

        ///<summary>Raises the DmxOfflineDataPrepared-event</summary>
        ///<param name="sender">Event sender</param>
        ///<param name="eventArgs">The event parameters</param>
        protected virtual void OnDmxOfflineDataPrepared(Object sender, DmxOfflineDataPreparedEventArgs eventArgs)
        {
            if (DmxOfflineDataPrepared != null)
                DmxOfflineDataPrepared(sender, eventArgs);
        }

        ///<summary>Raises the ConnectedRdmDevicesChanged-event</summary>
        ///<param name="sender">Event sender</param>
        ///<param name="eventArgs">The event parameters</param>
        protected virtual void OnConnectedRdmDevicesChanged(Object sender, ConnectedRdmDevicesChangedEventArgs eventArgs)
        {
            if (ConnectedRdmDevicesChanged != null)
                ConnectedRdmDevicesChanged(sender, eventArgs);
        }

        ///<summary>Raises the DmxDataReceived-event</summary>
        ///<param name="eventArgs">The event parameters</param>
        protected virtual void OnDmxDataReceived(DmxDataReceivedEventArgs eventArgs)
        {
            if (DmxDataReceived != null)
                DmxDataReceived(this, eventArgs);
        }

        private void OnRdmDisabled(Object sender, ValueEventArgs<RdmModelElementId> eventArgs)
        {
            // Events whose controller GUID differs from this device's ID are ignored.
            if (eventArgs.Value.ControllerGuid != Device.ID)
                return;

            // A root target empties every port's map, a port target empties only that port, and
            // other targets change nothing. No ConnectedRdmDevicesChanged event is raised for the
            // devices removed here.
            if (eventArgs.Value.TargetModelElement == RdmModelElementTarget.Root)
            {
                if (m_connectedDevices != null)
                {
                    for (int portId = 0; portId < m_connectedDevices.Length; portId++)
                    {
                        if (m_connectedDevices[portId] != null)
                            m_connectedDevices[portId].Clear();
                    }
                }
            }
            else if (eventArgs.Value.TargetModelElement == RdmModelElementTarget.Port)
            {
                RdmModelElementId id = eventArgs.Value;

                if (id.PortId != null)
                {
                    id = eventArgs.Value;
                    // The port id is cast to Int32 before it is bound-checked against the array
                    // length.
                    Int32 portId = (Int32)id.PortId.Value;

                    if (m_connectedDevices != null && portId < m_connectedDevices.Length)
                    {
                        if (m_connectedDevices[portId] != null)
                            m_connectedDevices[portId].Clear();
                    }
                }
            }
        }

        private void OnRdmRootDeviceRediscovered(Object sender, RdmRootDeviceRediscoveredEventArgs e)
        {
            if (e.ControllerGuid != Device.ID)
                return;

            // A device is added only when its port already has a dictionary, its unique id is not
            // RdmUniqueId.Empty and it is not yet listed. A rediscovery before any discovery on
            // that port, or a repeated rediscovery, raises no event.
            if (e.PortId < NumPorts && m_connectedDevices[e.PortId] != null && e.Identifier.RdmUniqueId != RdmUniqueId.Empty && !m_connectedDevices[e.PortId].ContainsKey(e.Identifier))
            {
                m_connectedDevices[e.PortId].Add(e.Identifier, new RdmDeviceInfo(e.Identifier));
                OnConnectedRdmDevicesChanged(this, new ConnectedRdmDevicesChangedEventArgs(e.PortId, e.Identifier));
            }
        }

        private void OnRdmDeviceLost(Object sender, RdmDeviceLostEventArgs e)
        {
            if (e.Port.RdmControllerDevice.Guid != Device.ID)
                return;

            Int32 portId = (int)e.Port.PortId;

            if (portId < NumPorts && m_connectedDevices[portId] != null)
            {
                // Remove returns false for an identifier that is not in the map, so losing an
                // unlisted device raises no event.
                if (m_connectedDevices[portId].Remove(e.Identifier))
                    OnConnectedRdmDevicesChanged(this, new ConnectedRdmDevicesChangedEventArgs(portId, e.Identifier));
            }
        }

        private void OnRdmDeviceDiscovery(Object sender, RdmDeviceDiscoveryEventArgs e)
        {
            if (e.Port.RdmControllerDevice.Guid != Device.ID)
                return;

            // Only DeviceDiscovered adds to the port map. Other discovery event types leave the
            // map as it is and only report the element's identifier through
            // ConnectedRdmDevicesChanged when one can be derived.
            if (e.EventType == RdmDeviceDiscoveryEventType.DeviceDiscovered)
                AddDiscoveredDevice(e.Element, (Int32)e.Port.PortId);
            else
            {
                RdmIdentifier? id = e.Element.RdmModelElementId.ToFixtureIdentifier();

                if (id != null)
                    OnConnectedRdmDevicesChanged(this, new ConnectedRdmDevicesChangedEventArgs(e.Port.PortId, id.Value));
            }

            // IsCurrentlyDiscovered becomes true only for DiscoveryStarted. A DeviceDiscovered
            // event or any other type sets it to false.
            e.Element.IsCurrentlyDiscovered = (e.EventType == RdmDeviceDiscoveryEventType.DiscoveryStarted) ? true : false;
        }

        private void AddDiscoveredDevice(RdmTopologyElement element, Int32 portId)
        {
            // Out-of-range ports are dropped before any state changes.
            if (portId < 0 || portId >= NumPorts)
                return;

            // The port's dictionary is created here even when the element turns out not to be a
            // device. This lets later rediscovery and loss events for that port be recorded.
            if (m_connectedDevices[portId] == null)
                m_connectedDevices[portId] = new Dictionary<RdmIdentifier, RdmDeviceInfo>();

            RdmModelElementId id = element.RdmModelElementId;

            if (!id.IsDevice())
                return;

            RdmIdentifier? identifier = id.ToFixtureIdentifier();

            if (identifier == null)
                return;

            try
            {
                // The element is added to the run-time model first. If that call throws
                // ArgumentException, the device attribute and the port entry below are skipped.
                m_rdmManager.ModelManager.RunTimeModel.AddTopologyElement(element);

                // Builds a device attribute element that holds the manufacturer and device IDs
                // joined by a colon, and attaches it under the topology element.
                RdmElement deviceElement = new RdmElement(DateTime.Now, RdmParameters.DeviceAttribute, RdmParameterPriority.Once, m_rdmManager.ModelManager.RunTimeModel, element);

                deviceElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmStringAttribute(
                    RdmParameters.DeviceAttribute,
                    m_rdmManager.ModelManager.RunTimeModel,
                    deviceElement,
                    string.Format("{0}:{1}", element.RdmModelElementId.ManufacturerId, element.RdmModelElementId.DeviceId),
                    DateTime.Now));

                element.AddElement(deviceElement);

                if (element.GetAttribute(Constants.OC, Constants.OD) == null)
                    RdmModelHelper.E(id, m_rdmManager.ModelManager.RunTimeModel, false);

                // AddDiscoveredDevice itself raises no ConnectedRdmDevicesChanged event.
                RdmDeviceInfo deviceInfo = new RdmDeviceInfo(identifier.Value);

                // The ContainsKey check makes a repeated discovery of the same identifier a no-op
                // here. Without it, Dictionary.Add would throw ArgumentException for the duplicate
                // key.
                if (!m_connectedDevices[portId].ContainsKey(deviceInfo.Identifier))
                    m_connectedDevices[portId].Add(deviceInfo.Identifier, deviceInfo);
            }
            catch (ArgumentException) // This one is thrown when model element already exist
            {
            }
        }
    }
}
