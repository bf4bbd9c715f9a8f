/*
 * Base for DMX output interfaces with RDM support, keeping per port the RDM devices that the
 * shared RDM manager reports for this controller. Every manager event is filtered by comparing its
 * controller GUID with Device.ID, so one manager can serve many interfaces. Discovery fills the
 * per-port dictionaries, loss and disable events empty them, and rediscovery adds root devices
 * back, raising ConnectedRdmDevicesChanged where the set changes. Subclasses supply the DMX output
 * itself and Dispose(bool); the public Dispose unsubscribes from the manager exactly once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Internals.Interfaces.Dmx
{
    internal abstract class DmxRdmInterfaceBase : ITorverexDmxRdmInterface, IDisposable
    {
        protected readonly SympholightRdmManager RdmManager;
        /// <summary>
        /// Indexed by port id; each entry stays null until AddDiscoveredDevice first runs for that
        /// port, and rediscovery or loss events for a port without a dictionary are ignored.
        /// </summary>
        private readonly Dictionary<RdmIdentifier, RdmDeviceInfo>[] connectedDevices;
        /// <summary>
        /// True where the output's bus interface sets the Epix attribute to DmxOutputMode.Epix.
        /// </summary>
        private readonly bool[] epixPorts;
        private bool disposed;
        private readonly ILiveDevice liveInterface;
        private readonly ISystemDevice device;
        private readonly int numPorts;
        public event EventHandler<ConnectedRdmDevicesChangedEventArgs> ConnectedRdmDevicesChanged;
        public event EventHandler<DmxDataReceivedEventArgs> DmxDataReceived;
        public event EventHandler<IDatagram> RdmDataReceived;
        public event EventHandler<DmxOfflineDataPreparedEventArgs> DmxOfflineDataPrepared;

        protected DmxRdmInterfaceBase(ISystemDevice systemDevice, ILiveDevice liveDevice, SympholightRdmManager rdmManager)
        {
            device = systemDevice;
            liveInterface = liveDevice;
            RdmManager = rdmManager;
            // numPorts must be set before the arrays are sized, because NumPorts reads that field;
            // sizing first would give zero-length arrays.
            var outputs = systemDevice.FindDmxOutputs().ToArray();
            numPorts = outputs.Length;
            connectedDevices = new Dictionary<RdmIdentifier, RdmDeviceInfo>[NumPorts];
            epixPorts = new bool[NumPorts];
            foreach (var output in outputs)
            {
                UpdatePortTypeFromBusInterface(output);
            }
            rdmManager.RdmDeviceDiscoveryEvent += OnRdmDeviceDiscovery;
            rdmManager.RdmDeviceLost += OnRdmDeviceLost;
            rdmManager.RdmRootDeviceRediscovered += OnRdmRootDeviceRediscovered;
            rdmManager.RdmDisabled += OnRdmDisabled;
        }

        /// <summary>
        /// The flag is set before Dispose(true) runs, so a repeated or reentrant call returns at
        /// once; the derived cleanup runs before the manager handlers are removed.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Dispose(true);
            RdmManager.RdmDeviceDiscoveryEvent -= OnRdmDeviceDiscovery;
            RdmManager.RdmDeviceLost -= OnRdmDeviceLost;
            RdmManager.RdmRootDeviceRediscovered -= OnRdmRootDeviceRediscovered;
            RdmManager.RdmDisabled -= OnRdmDisabled;
        }

        public ILiveDevice LiveInterface => liveInterface;
        public ISystemDevice Device => device;
        public int NumPorts => numPorts;
        public abstract RdmUniqueId UniqueId { get; }

        /// <summary>
        /// Copies the values into a new list, so callers get a snapshot that later discovery does
        /// not change. A portId at or beyond the port count, or a port that has no dictionary yet,
        /// gives an empty collection.
        /// </summary>
        public ReadOnlyCollection<RdmDeviceInfo> GetConnectedDevices(int portId)
        {
            var devices = portId < connectedDevices.Length ? connectedDevices[portId] : null;
            return new List<RdmDeviceInfo>((IEnumerable<RdmDeviceInfo>)devices?.Values ?? Array.Empty<RdmDeviceInfo>()).AsReadOnly();
        }

        public bool IsEpixPort(int portIndex)
        {
            // Out-of-range indexes give false rather than throwing.
            return portIndex >= 0 && portIndex < epixPorts.Length && epixPorts[portIndex];
        }

        /// <summary>
        /// Null ports and output indexes outside the port range are ignored. The flag is
        /// overwritten on every call, so an output whose attribute is missing or set to another
        /// mode is reset to false.
        /// </summary>
        public void UpdatePortTypeFromBusInterface(IBusInterface port)
        {
            if (port == null)
                return;
            var outputIndex = port.GetDmxOutputIndex();
            if (outputIndex < 0 || outputIndex >= epixPorts.Length)
                return;
            epixPorts[outputIndex] = port.TryGetAttributeValue(DmxMasterBusInterface.AttributeEpix, out DmxOutputMode outputMode) &&
                       outputMode == DmxOutputMode.Epix;
        }

        public abstract void SetDefaultDmxData(byte[][] dmxData);
        public abstract bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, int[] portMapping);
        public abstract void Apply(UPM update);
        public abstract void UpdateFromBusInterface(IAttributeAccessorBase attribute);

        /// <summary>
        /// Default is a no-op; subclasses override it when they need it.
        /// </summary>
        public virtual void FinalizeUpdates(long outputTime, uint frameId)
        {
        }

        public virtual void TakeScreenshot(int index)
        {
        }

        protected virtual void OnRdmDataReceived(IDatagram eventData)
        {
            RdmDataReceived?.Invoke(this, eventData);
        }

        /// <summary>
        /// Forwards the given sender rather than this, so events relayed from elsewhere keep their
        /// source.
        /// </summary>
        protected virtual void OnDmxOfflineDataPrepared(object sender, DmxOfflineDataPreparedEventArgs e)
        {
            DmxOfflineDataPrepared?.Invoke(sender, e);
        }

        protected virtual void OnConnectedRdmDevicesChanged(object sender, ConnectedRdmDevicesChangedEventArgs eventData)
        {
            ConnectedRdmDevicesChanged?.Invoke(sender, eventData);
        }

        protected virtual void OnDmxDataReceived(DmxDataReceivedEventArgs eventData)
        {
            DmxDataReceived?.Invoke(this, eventData);
        }

        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// A Model target clears every port; a Port target with a PortId clears only that port.
        /// Other targets or a missing PortId are ignored, and no ConnectedRdmDevicesChanged is
        /// raised for a clear.
        /// </summary>
        private void OnRdmDisabled(object sender, ValueEventArgs<RdmModelElementId> e)
        {
            if (e.Value.ControllerGuid != Device.ID)
                return;
            if (e.Value.TargetModelElement == RdmModelElementTarget.Model)
            {
                if (connectedDevices == null)
                    return;
                for (var index = 0; index < connectedDevices.Length; ++index)
                    connectedDevices[index]?.Clear();
            }
            else
            {
                if (e.Value.TargetModelElement != RdmModelElementTarget.Port || !e.Value.PortId.HasValue)
                    return;
                var portId = e.Value.PortId.Value;
                if (connectedDevices == null || portId >= connectedDevices.Length)
                    return;
                connectedDevices[portId]?.Clear();
            }
        }

        /// <summary>
        /// Adds the root device only if its port is in range, already has a dictionary, the unique
        /// id is not RdmUniqueId.Empty, and the identifier is not yet present; only then is a
        /// change raised.
        /// </summary>
        private void OnRdmRootDeviceRediscovered(object sender, RdmRootDeviceRediscoveredEventArgs e)
        {
            if (e.ControllerGuid != Device.ID || e.PortId >= NumPorts || connectedDevices[e.PortId] == null ||
                e.Identifier.RdmUniqueId == RdmUniqueId.Empty || connectedDevices[e.PortId].ContainsKey(e.Identifier))
                return;
            connectedDevices[e.PortId].Add(e.Identifier, new RdmDeviceInfo(e.Identifier));
            OnConnectedRdmDevicesChanged(this, new ConnectedRdmDevicesChangedEventArgs(e.PortId, e.Identifier));
        }

        private void OnRdmDeviceLost(object sender, RdmDeviceLostEventArgs e)
        {
            if (e.Port.RdmControllerDevice.Guid != Device.ID)
                return;
            var portId = e.Port.PortId;
            // Remove returns false for an unknown identifier, so the change event fires only when
            // a device was actually removed.
            if (portId >= NumPorts || connectedDevices[portId] == null || !connectedDevices[portId].Remove(e.Identifier))
                return;
            OnConnectedRdmDevicesChanged(this, new ConnectedRdmDevicesChangedEventArgs(portId, e.Identifier));
        }

        /// <summary>
        /// DiscoveryStarted records the element without raising a change event; any other event
        /// type raises a change for the element's fixture identifier, if it has one, but leaves the
        /// dictionary untouched.
        /// </summary>
        private void OnRdmDeviceDiscovery(object sender, RdmDeviceDiscoveryEventArgs e)
        {
            if (e.Port.RdmControllerDevice.Guid != Device.ID)
                return;
            if (e.EventType == RdmDeviceDiscoveryEventType.DiscoveryStarted)
                AddDiscoveredDevice(e.Element, e.Port.PortId);
            else
            {
                var fixtureIdentifier = e.Element.Id.ToFixtureIdentifier();
                if (fixtureIdentifier != null)
                {
                    OnConnectedRdmDevicesChanged(this, new ConnectedRdmDevicesChangedEventArgs(e.Port.PortId,
                        fixtureIdentifier.Value));
                }
            }

            // Runs even when AddDiscoveredDevice returned early, so the flag always follows the
            // latest event type.
            e.Element.IsCurrentlyDiscovered = e.EventType == RdmDeviceDiscoveryEventType.DiscoveryStarted;
        }

        /// <summary>
        /// The port's dictionary is created before the device checks, so a valid port gets an empty
        /// dictionary even when the element is not a device or has no fixture identifier.
        /// </summary>
        private void AddDiscoveredDevice(RdmTopologyElement parentElement, int portId)
        {
            if (portId < 0 || portId >= NumPorts)
                return;
            if (connectedDevices[portId] == null)
                connectedDevices[portId] = new Dictionary<RdmIdentifier, RdmDeviceInfo>();
            var elementId = parentElement.Id;
            if (!elementId.IsDevice())
                return;
            var identifier = elementId.ToFixtureIdentifier();
            if (identifier == null)
                return;
            // The element is added to the runtime model and given a DISC_UNIQUE_BRANCH child
            // before the duplicate check, so a device already listed still gets this model work.
            // An ArgumentException from any step is swallowed, and the device is then not
            // recorded.
            try
            {
                RdmManager.ModelManager.RunTimeModel.AddTopologyElement(parentElement);
                var element = new RdmElement(DateTime.Now, "RDM_PARAMETER_DISC_UNIQUE_BRANCH",
                    RdmParameterPriority.Once, RdmManager.ModelManager.RunTimeModel, parentElement);
                // The attribute value joins ManufacturerId and DeviceId with a single space.
                element.AddAttribute(new RdmStringAttribute("RDM_PARAMETER_DISC_UNIQUE_BRANCH",
                    RdmManager.ModelManager.RunTimeModel,
                    element, $"{parentElement.Id.ManufacturerId} {parentElement.Id.DeviceId}", DateTime.Now, false, null));
                parentElement.AddElement(element);
                // RdmModelHelper.M is called only when the element has no DEVICE_INFO attribute
                // yet.
                if (parentElement.GetAttribute("DEVICE_INFO",
                        "RDM_PARAMETER_DEVICE_INFO") == null)
                    RdmModelHelper.M(elementId,
                        RdmManager.ModelManager.RunTimeModel, false);
                var deviceInfo = new RdmDeviceInfo(identifier.Value);
                // Checking first keeps Add from throwing on a duplicate, which the catch would
                // otherwise swallow.
                if (connectedDevices[portId].ContainsKey(deviceInfo.Identifier))
                    return;
                connectedDevices[portId].Add(deviceInfo.Identifier, deviceInfo);
            }
            catch (ArgumentException)
            {
            }
        }
    }
}
