/*
 * Base for DMX/RDM output interfaces. It keeps, per DMX output port, the RDM devices seen on this
 * controller, plus a flag telling whether each port runs in Epix mode. Handlers on the shared
 * SympholightRdmManager, attached in the constructor, keep only events whose controller Guid
 * equals Device.ID. They update the per-port dictionaries and raise ConnectedRdmDevicesChanged.
 * Dispose detaches them once, and subclasses supply DMX output and RDM request sending.
 */
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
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
using Torverex.Devices.Rdm.Structs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Torverex.Devices.Interfaces.Dmx
{
    internal abstract class TorverexDmxRdmInterface : ITorverexDmxRdmInterface
    {
        #region Fields
        /// <summary>
        /// Shared RDM manager. Its events are subscribed in the constructor and unsubscribed in
        /// Dispose, and its runtime model receives discovered topology elements.
        /// </summary>
        protected readonly SympholightRdmManager _sympholightRdmManager;

        /// <summary>
        /// One Epix flag per DMX output, indexed by the output index from GetDmxOutputIndex.
        /// </summary>
        private readonly bool[] _epixPorts;
        /// <summary>
        /// One dictionary per port, keyed by RdmIdentifier, so the same device seen again on a port
        /// is skipped or replaced rather than listed twice.
        /// </summary>
        private readonly ConcurrentDictionary<RdmIdentifier, RdmDeviceInfo>[] _connectedDevicesAtPort;
        /// <summary>
        /// Makes Dispose idempotent, so the manager handlers are detached at most once.
        /// </summary>
        private bool _isDisposed;
        #endregion

        #region Properties
        public ILiveDevice LiveInterface { get; }
        public ISystemDevice Device { get; }
        public abstract RdmUniqueId UniqueId { get; }
        public int NumPorts { get; }
        #endregion

        #region Events
        public event EventHandler<ConnectedRdmDevicesChangedEventArgs> ConnectedRdmDevicesChanged;
        public event EventHandler<DmxDataReceivedEventArgs> DmxDataReceived;
        public event EventHandler<IDatagram> RdmDataReceived;
        public event EventHandler<DmxOfflineDataPreparedEventArgs> DmxOfflineDataPrepared;
        #endregion

        #region AbstractMethodes
        public abstract void SetDefaultDmxData(byte[][] dmxData);
        public abstract bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, int[] portMapping);
        public abstract void SendRdmRequest(RdmRequest request);
        public abstract void UpdateFromBusInterface(IAttributeAccessorBase attribute);
        protected abstract void OnDispose();
        #endregion

        #region Consturctor
        protected TorverexDmxRdmInterface(ISystemDevice device, ILiveDevice liveInterface, SympholightRdmManager sympholightRdmManager)
        {
            Device = device;
            LiveInterface = liveInterface;
            _sympholightRdmManager = sympholightRdmManager;
            // NumPorts is the number of DMX outputs found at construction, and both per-port
            // arrays are sized from it.
            var outputs = device.FindDmxOutputs().ToArray();
            NumPorts = outputs.Length;
            _connectedDevicesAtPort = new ConcurrentDictionary<RdmIdentifier, RdmDeviceInfo>[NumPorts];
            for (var i = 0; i < NumPorts; i++)
            {
                _connectedDevicesAtPort[i] = new ConcurrentDictionary<RdmIdentifier, RdmDeviceInfo>();
            }

            _epixPorts = new bool[NumPorts];
            foreach (var output in outputs)
            {
                // An output whose index is outside 0..NumPorts-1 is ignored here, and its port
                // keeps the default non-Epix flag.
                UpdatePortTypeFromBusInterface(output);
            }

            // Subscription comes after both arrays are built, so the handlers never index into
            // unallocated arrays.
            sympholightRdmManager.RdmDeviceDiscoveryEvent += OnRdmRootDeviceDiscoveryEvent;
            sympholightRdmManager.RdmDeviceLost += OnRdmDeviceLost;
            sympholightRdmManager.RdmRootDeviceRediscovered += OnRdmRootDeviceRediscovered;
            sympholightRdmManager.RdmDisabled += OnRdmDisabled;

        }

        #endregion

        #region Methods
        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                // Subclass cleanup runs before the manager handlers are removed.
                OnDispose();
                _sympholightRdmManager.RdmDeviceDiscoveryEvent -= OnRdmRootDeviceDiscoveryEvent;
                _sympholightRdmManager.RdmDeviceLost -= OnRdmDeviceLost;
                _sympholightRdmManager.RdmRootDeviceRediscovered -= OnRdmRootDeviceRediscovered;
                _sympholightRdmManager.RdmDisabled -= OnRdmDisabled;
            }
        }

        public ReadOnlyCollection<RdmDeviceInfo> GetConnectedDevices(int portId)
        {
            if (portId >= 0 && portId < _connectedDevicesAtPort.Length)
            {
                // Returns a snapshot copy, so later discoveries do not change a list already
                // handed out. Example: with NumPorts 2, portId 2 falls through to an empty list
                // instead of throwing.
                return _connectedDevicesAtPort[portId].Values.ToList().AsReadOnly();
            }

            return new List<RdmDeviceInfo>().AsReadOnly();
        }

        public bool IsEpixPort(int portIndex)
        {
            return portIndex >= 0 && portIndex < _epixPorts.Length && _epixPorts[portIndex];
        }

        public void UpdatePortTypeFromBusInterface(IBusInterface port)
        {
            if (port == null) return;

            // Can be called again after configuration changes. A missing Epix attribute sets the
            // flag back to false, because TryGetAttributeValue fails.
            var portIndex = port.GetDmxOutputIndex();
            if (portIndex >= 0 && portIndex < _epixPorts.Length)
            {
                _epixPorts[portIndex] = port.TryGetAttributeValue(DmxMasterBusInterface.AttributeEpix, out var dmx)
                                        && dmx == DmxOutputMode.Epix;
            }
        }

        public virtual void FinalizeUpdates(long outputTime, uint frameId)
        {
        }

        public virtual void TakeScreenshot(int index)
        { }

        protected virtual void OnRdmDataReceived(IDatagram datagram)
        {
            RdmDataReceived?.Invoke(this, datagram);
        }

        /// <summary>
        /// Forwards the original sender, whereas OnDmxDataReceived and OnRdmDataReceived always use
        /// this.
        /// </summary>
        protected virtual void OnDmxOfflineDataPrepared(object sender, DmxOfflineDataPreparedEventArgs e)
        {
            DmxOfflineDataPrepared?.Invoke(sender, e);
        }

        protected virtual void OnConnectedRdmDevicesChanged(object sender, ConnectedRdmDevicesChangedEventArgs e)
        {
            ConnectedRdmDevicesChanged?.Invoke(sender, e);
        }
        protected virtual void OnDmxDataReceived(DmxDataReceivedEventArgs e)
        {
            DmxDataReceived?.Invoke(this, e);
        }
        /// <summary>
        /// Disabling the whole controller clears every port. Disabling a port clears only that
        /// port, and only if PortId is present and below the array length. No
        /// ConnectedRdmDevicesChanged is raised for these removals.
        /// </summary>
        private void OnRdmDisabled(object sender, ValueEventArgs<RdmModelElementId> e)
        {
            if (e.Value.ControllerGuid == Device.ID)
            {
                if (e.Value.TargetModelElement == RdmModelElementTarget.Controller)
                {
                    for (var i = 0; i < _connectedDevicesAtPort.Length; i++)
                    {
                        _connectedDevicesAtPort[i].Clear();
                    }
                }
                else if (e.Value.TargetModelElement == RdmModelElementTarget.Port)
                {
                    if (e.Value.PortId.HasValue)
                    {
                        var portIndex = e.Value.PortId.Value;
                        if (portIndex < _connectedDevicesAtPort.Length)
                        {
                            _connectedDevicesAtPort[portIndex].Clear();
                        }
                    }
                }
            }
        }

        private void OnRdmRootDeviceRediscovered(object sender, RdmRootDeviceRediscoveredEventArgs e)
        {
            // The checks short-circuit in order, and TryAdd comes last, so the dictionary changes
            // only for this controller, a port in range and a non-empty unique id. The event fires
            // only when the device was not already listed, and an existing entry is left as it is.
            if (e.ControllerGuid == Device.ID &&
                e.PortId < NumPorts &&
                e.Identifier.RdmUniqueId != RdmUniqueId.Empty &&
                _connectedDevicesAtPort[e.PortId].TryAdd(e.Identifier, new RdmDeviceInfo(e.Identifier)))
            {
                OnConnectedRdmDevicesChanged(this, new ConnectedRdmDevicesChangedEventArgs(e.PortId, e.Identifier));
            }
        }

        private void OnRdmDeviceLost(object sender, RdmDeviceLostEventArgs args)
        {
            // If Port or its controller is null, the lifted Guid comparison is false and the event
            // is ignored.
            if (args.Port?.RdmControllerDevice?.Guid == Device.ID)
            {
                var portIndex = args.Port.PortId;
                // The change event fires only when an entry was actually removed.
                if (portIndex < NumPorts && _connectedDevicesAtPort[portIndex].TryRemove(args.Identifier, out _))
                {
                    OnConnectedRdmDevicesChanged(this, new ConnectedRdmDevicesChangedEventArgs(portIndex, args.Identifier));
                }
            }
        }

        private void OnRdmRootDeviceDiscoveryEvent(object sender, RdmDeviceDiscoveryEventArgs e)
        {
            if (e.Port?.RdmControllerDevice?.Guid == Device.ID)
            {
                AddRdmDevice(e.Element, e.Port.PortId);
                // The element is flagged as being discovered only for DiscoveryStarted events. Any
                // other event type sets the flag to false.
                e.Element.IsCurrentlyDiscovered = e.EventType == RdmDeviceDiscoveryEventType.DiscoveryStarted;
            }
        }

        /// <summary>
        /// Adds the element only when the port is in range and the model id is a device with a
        /// fixture identifier. When the runtime model accepts the element, it attaches a "UniqueId"
        /// string made of four hex digits of manufacturer id, a colon, and eight of device id.
        /// Example: manufacturer 0x12AB with device 0x1 gives "12AB:00000001".
        /// </summary>
        private void AddRdmDevice(RdmTopologyElement topologyElement, byte portId)
        {
            if (portId < NumPorts)
            {
                var modelId = topologyElement.Id;
                if (modelId.IsDevice())
                {
                    var fixtureIdentifier = modelId.ToFixtureIdentifier();
                    if (fixtureIdentifier.HasValue)
                    {
                        try
                        {
                            // If the runtime model does not accept the element, nothing is
                            // recorded for the port and no change event is raised.
                            if (_sympholightRdmManager.ModelManager.RunTimeModel.AddTopologyElement(topologyElement))
                            {
                                var uniqueIdElement = new RdmElement(DateTime.Now,
                                    "UniqueId",
                                    RdmParameterPriority.Once,
                                    _sympholightRdmManager.ModelManager.RunTimeModel,
                                    topologyElement);
                                uniqueIdElement.AddAttribute(new RdmStringAttribute(
                                    "UniqueId",
                                    _sympholightRdmManager.ModelManager.RunTimeModel,
                                    uniqueIdElement,
                                    $"{modelId.ManufacturerId:X4}:{modelId.DeviceId:X8}",
                                    DateTime.Now));
                                topologyElement.AddElement(uniqueIdElement);

                                // The trigger-discovery attribute is written as false only when
                                // the element has none, so an existing value is kept.
                                if (topologyElement.GetAttribute("InternalInformation", "TriggerFullDiscovery") == null)
                                {
                                    RdmModelHelper.SaveTriggerDiscoveryAttribute(modelId, _sympholightRdmManager.ModelManager.RunTimeModel, false);
                                }

                                var device = new RdmDeviceInfo(fixtureIdentifier.Value);
                                // The indexer overwrites any existing entry for this identifier,
                                // unlike the TryAdd used on rediscovery.
                                _connectedDevicesAtPort[portId][device.Identifier] = device;
                                OnConnectedRdmDevicesChanged(this, new ConnectedRdmDevicesChangedEventArgs(portId, device.Identifier));
                            }
                        }
                        catch (ArgumentException)
                        {
                            //Trying to add an existing resource that was discovered very new maybe. But works anyway
                        }
                    }
                }
            }
        }
        
        #endregion
    }
}
