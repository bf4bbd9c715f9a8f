namespace A
{
    using Torverex.Contracts.Internal.Rdm;
    using Torverex.Contracts.Internal.Rdm.Enum;
    using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
    using Torverex.Devices.Rdm.Enum;
    using Torverex.Devices.Rdm.Logic;
    using Torverex.Devices.Rdm.Logic.Args;
    using Torverex.Devices.Rdm.Model;
    using Torverex.Devices.Rdm.Model.RunTimeModel;
    using System;
    using System.Collections.Generic;

    internal sealed partial class BCY : ZCY
    {
        /// <summary>
        /// Whether the scanned root device is known to the model but was not found yet.
        /// </summary>
        private bool m_isNewDevice;

        /// <summary>
        /// Whether the scanned device should be remapped.
        /// </summary>
        private bool m_shouldRemap;

        /// <summary>
        /// Whether this instance has been disposed.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// The root devices found.
        /// </summary>
        private readonly HashSet<RdmUniqueId> m_devicesFound = new HashSet<RdmUniqueId>();

        /// <summary>
        /// The sub-devices still to be discovered.
        /// </summary>
        private readonly Queue<ushort> m_undiscoveredSubDevices = new Queue<ushort>();

        /// <summary>
        /// The sub-devices that are considered lost.
        /// </summary>
        private readonly HashSet<ushort> m_lostSubDevices = new HashSet<ushort>();

        /// <summary>
        /// The sub-devices discovered.
        /// </summary>
        private readonly HashSet<ushort> m_discoveredSubDevices = new HashSet<ushort>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BCY" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public BCY(NTY context)
            : base(context)
        {
            // The handler is attached once here and detached in Dispose, so sub-device bookkeeping
            // only runs while this state object is alive.
            this.NextRootDevice += this.OnNextRootDevice;
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public override void Dispose()
        {
            // Dispose may be called more than once; the flag keeps base.Dispose and the handler
            // removal from running twice.
            if (this.m_disposed)
                return;

            this.m_disposed = true;

            base.Dispose();

            // Detaching after base.Dispose means the handler stays attached while the base class
            // tears down.
            this.NextRootDevice -= this.OnNextRootDevice;
        }

        /// <summary>
        /// Called when an RdmRequestDevice receives a response.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="rawResponse">The raw response.</param>
        /// <param name="response">The response.</param>
        protected override void OnDeviceResponse(QEY request, BEY rawResponse, XEY response)
        {
            // Only devices already present in the runtime model take the rediscovery path; unknown
            // devices go straight to the base handling at the end.
            if (this.RootDeviceExists(this.CurrentUniqueId))
            {
                // The sub-device index arrives in wire byte order, so it is swapped on
                // little-endian hosts before being compared; without the swap, index 1 would read
                // as 256.
                ushort subDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(rawResponse.SubDeviceIndex) : rawResponse.SubDeviceIndex;

                // Index 0 addresses the root device itself; any other value is a sub-device.
                if (subDeviceIndex == 0)
                {
                    // A mute reply confirms a known root device is present, so its rediscovery
                    // starts here. Remapping is cleared first so that a stale flag from the
                    // previous device cannot affect the sub-device decisions.
                    if (rawResponse.ParameterId == RdmParameterId.DiscoveryMute)
                    {
                        this.m_shouldRemap = false;
                        this.BeginDiscovery(this.CurrentUniqueId);
                        return;
                    }
                    else if (rawResponse.ParameterId == RdmParameterId.DeviceInfo)
                    {
                        // The two-argument overload compares the device info against the request
                        // and decides whether the model entry must be rebuilt.
                        this.m_shouldRemap = this.RootDeviceExists(this.CurrentUniqueId, request);

                        // A device is reported as found and handed to the base only if it needs a
                        // remap or is new in this pass. Otherwise it skips straight to its known
                        // sub-devices.
                        if (this.m_shouldRemap || this.m_isNewDevice)
                        {
                            this.OnRootDeviceFound(this.CurrentUniqueId);
                            base.OnDeviceResponse(request, rawResponse, response);
                            return;
                        }
                        this.BeginNextRootDevice();
                        return;
                    }
                    else
                    {
                        base.OnDeviceResponse(request, rawResponse, response);
                        return;
                    }
                }
                else
                {
                    // A sub-device that is already modelled is completed locally without base
                    // processing, unless the root is being remapped, in which case every
                    // sub-device goes through the base.
                    if (rawResponse.ParameterId == RdmParameterId.DeviceInfo)
                    {
                        RdmUniqueId uniqueId = this.CurrentUniqueId;

                        if (this.SubDeviceExists(uniqueId, subDeviceIndex) && !this.m_shouldRemap)
                        {
                            // Completing before moving on raises DiscoveryCompleted for the
                            // sub-device, which OnNextRootDevice records as discovered; this is
                            // what keeps it out of the lost set.
                            this.CompleteDiscovery(subDeviceIndex);
                            this.BeginDiscovery(uniqueId, subDeviceIndex);
                            this.BeginNextRootDevice();
                        }
                        else
                        {
                            base.OnDeviceResponse(request, rawResponse, response);
                        }
                        return;
                    }
                    else
                    {
                        base.OnDeviceResponse(request, rawResponse, response);
                        return;
                    }
                }
            }

            base.OnDeviceResponse(request, rawResponse, response);
        }

        /// <summary>
        /// Called when an RdmRequestDevice receives a timeout.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        /// <param name="result">The result.</param>
        protected override void OnDeviceTimeout(QEY request, BEY response, XEY result)
        {
            // A timeout on a device-info request for a sub-device still expected from the model
            // does not stop the walk. The scan moves on, and that sub-device stays in the lost
            // set.
            if ((response.ParameterId == RdmParameterId.DeviceInfo) && (this.m_lostSubDevices.Count > 0))
            {
                ushort subDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(response.SubDeviceIndex) : response.SubDeviceIndex;

                if (this.m_lostSubDevices.Contains(subDeviceIndex))
                {
                    this.BeginNextRootDevice();
                }
            }

            base.OnDeviceTimeout(request, response, result);
        }

        /// <summary>
        /// Called when a root device has been found.
        /// </summary>
        /// <param name="uniqueId">The unique identifier.</param>
        protected override void OnRootDeviceFound(RdmUniqueId uniqueId)
        {
            // Clearing the flag here means a later CompleteDiscovery for this root reports it as
            // not new.
            this.m_isNewDevice = false;

            this.m_devicesFound.Add(uniqueId);

            RdmModelElementId elementId = uniqueId.ToModelElementId(this.PortDevice);

            RdmTopologyElement topologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(elementId);

            if (topologyElement != null)
            {
                // Reaching the device resets its missed-discovery counter, so a single found reply
                // is enough to undo earlier misses.
                topologyElement.ResetMissedDiscoveryCount();
            }

            base.OnRootDeviceFound(uniqueId);
        }

        /// <summary>
        /// Called when an RdmRootDeviceLost occurs.
        /// </summary>
        /// <param name="args">The instance containing the event data.</param>
        protected override void OnRootDeviceLost(REY args)
        {
            // Only a single, modelled device that was seen in this pass is reported as lost. Range
            // losses and unseen devices are ignored here.
            if (args.IsSingleDevice && this.m_devicesFound.Contains(args.Lower) && this.RootDeviceExists(args.Lower))
            {
                this.OnDeviceLost(new RdmDeviceLostEventArgs(new RdmIdentifier(args.Lower, null), this.PortDevice));
            }
        }

        /// <summary>
        /// Called when this state is entered.
        /// </summary>
        protected override void OnEnter()
        {
            // Expired root devices are purged before the base state starts its scan.
            this.PurgeExpiredRootDevices();

            base.OnEnter();
        }

        /// <summary>
        /// Called when a fixture must be removed from the fixture list.
        /// </summary>
        /// <param name="rdmUniqueId">The RDM unique identifier.</param>
        internal void RemoveRootDevice(RdmIdentifier rdmUniqueId)
        {
            // Only root identifiers are handled; for a sub-device identifier this method does
            // nothing.
            if (rdmUniqueId.IsRootDevice)
            {
                this.m_devicesFound.Remove(rdmUniqueId.RdmUniqueId);

                RdmModelElementId elementId = RdmModelExtensions.ToRootDeviceModelElementId(rdmUniqueId, this.PortDevice.RdmControllerDevice.Guid, this.PortDevice.PortId);

                RdmTopologyElement topologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(elementId);
                if (topologyElement != null)
                {
                    // The keys are copied first because OnDeviceLost may change the children
                    // collection, and changing it while enumerating it would throw.
                    ICollection<RdmIdentifier> subdevices = new LinkedList<RdmIdentifier>();

                    foreach (IRdmTopologyElementId subDevice in topologyElement.ReadOnlyChildrenCollection.Keys)
                    {
                        if (subDevice.TargetModelElement == RdmModelElementTarget.RdmSubDevice)
                        {
                            RdmIdentifier subDeviceKey = new RdmIdentifier(rdmUniqueId.RdmUniqueId, subDevice.SubDeviceIndex);

                            subdevices.Add(subDeviceKey);
                        }
                    }

                    // remove all the subdevices first
                    foreach (RdmIdentifier rdmIdentifier in subdevices)
                    {
                        this.OnDeviceLost(new RdmDeviceLostEventArgs(rdmIdentifier, this.PortDevice));
                    }
                }
            }
        }

        /// <summary>
        /// Continues with the next sub-device, or completes the root device and moves on to the next root device.
        /// </summary>
        private void BeginNextRootDevice()
        {
            RdmModelElementId elementId = this.CurrentUniqueId.ToModelElementId(this.PortDevice);

            RdmTopologyElement topologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(elementId);
            // If the topology element or its root element is missing, the null chain leaves the
            // manufacturer value at 0, which skips the sub-device walk.
            RdmElement rootElement = topologyElement?.GetElement(RdmModelElementTargetTextTranslator.Translate(RdmModelElementTarget.RdmRootDevice));

            RdmAttributeBase attribute = (rootElement == null) ? null : rootElement.GetAttribute(RdmCommonBase.ManufaturerIdId);
            AUY valueAttr = attribute as AUY;
            int value = (valueAttr == null) ? 0 : valueAttr.Value;

            // Sub-devices are queried one at a time; each device-info reply or timeout calls back
            // into this method to dequeue the next. With a manufacturer value of 0, the queue is
            // ignored and the root is completed.
            if ((this.m_undiscoveredSubDevices.Count > 0) && (value > 0))
            {
                ushort subDeviceIndex = this.m_undiscoveredSubDevices.Dequeue();

                this.SendDiscoveryEvent(subDeviceIndex);
                VTY.RequestDeviceInfo(this.CurrentUniqueId, this.PortDevice, subDeviceIndex);
                return;
            }

            // The root's DiscoveryCompleted must be raised before moving on, because
            // OnNextRootDevice uses it to report the lost sub-devices for the current root.
            this.CompleteDiscovery();
            base.MoveToNextRootDevice();
        }

        /// <summary>
        /// Begins the discovery method.
        /// </summary>
        /// <param name="uniqueId">The unique identifier.</param>
        private void BeginDiscovery(RdmUniqueId uniqueId)
        {
            // New means the device is modelled but was not yet seen in this pass; this is
            // evaluated before the Add below, which would otherwise make it false.
            this.m_isNewDevice = this.RootDeviceExists(uniqueId) && !this.m_devicesFound.Contains(uniqueId);

            this.m_devicesFound.Add(uniqueId);

            this.SendDiscoveryEvent();

            this.RaiseRootDeviceRediscovered(new RdmRootDeviceRediscoveredEventArgs(this.PortDevice.RdmControllerDevice.Guid, this.PortDevice.PortId, new RdmIdentifier(uniqueId, null)));

            RdmModelElementId elementId = uniqueId.ToModelElementId(this.PortDevice);
            RdmTopologyElement topologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(elementId);

            // The queue is refilled from the model's sub-device children. Children without an
            // index are skipped.
            this.m_undiscoveredSubDevices.Clear();

            if (topologyElement != null)
            {
                foreach (RdmTopologyElement localSubDevice in topologyElement.ReadOnlyChildrenCollection.Values)
                {
                    IRdmTopologyElementId childElementId = localSubDevice.Id;

                    if (childElementId.TargetModelElement == RdmModelElementTarget.RdmSubDevice)
                    {
                        if (childElementId.SubDeviceIndex.HasValue)
                        {
                            this.m_undiscoveredSubDevices.Enqueue(childElementId.SubDeviceIndex.Value);
                        }
                    }
                }
            }

            this.m_discoveredSubDevices.Clear();
            this.m_lostSubDevices.Clear();
            // Every expected sub-device starts out as lost. Sub-devices that complete are removed
            // in OnNextRootDevice, so whatever is left was missed.
            this.m_lostSubDevices.UnionWith(this.m_undiscoveredSubDevices);

            // Asks for the root's device info (sub-device 0); the reply comes back through
            // OnDeviceResponse.
            VTY.RequestDeviceInfo(this.CurrentUniqueId, this.PortDevice, 0);
        }

        /// <summary>
        /// Begins the discovery.
        /// </summary>
        /// <param name="uniqueId">The unique identifier.</param>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        private void BeginDiscovery(RdmUniqueId uniqueId, ushort subDeviceIndex)
        {
        }

        /// <summary>
        /// Called when the device exists.
        /// </summary>
        /// <param name="uniqueId">The unique identifier.</param>
        /// <returns></returns>
        private bool RootDeviceExists(RdmUniqueId uniqueId)
        {
            RdmModelElementId elementId = uniqueId.ToModelElementId(this.PortDevice);

            return (RdmModelManager.RunTimeModel.GetTopologyElement(elementId) != null);
        }

        /// <summary>
        /// Called when the sub-device exists.
        /// </summary>
        /// <param name="uniqueId">The unique identifier.</param>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        /// <returns></returns>
        private bool SubDeviceExists(RdmUniqueId uniqueId, ushort subDeviceIndex)
        {
            // Index 0 means the root device, so the root lookup is reused.
            if (subDeviceIndex == 0)
            {
                return this.RootDeviceExists(uniqueId);
            }
            else
            {
                RdmModelElementId elementId = uniqueId.ToModelElementId(this.PortDevice);
                elementId.TargetModelElement = RdmModelElementTarget.RdmSubDevice;
                elementId.SubDeviceIndex = subDeviceIndex;

                return (RdmModelManager.RunTimeModel.GetTopologyElement(elementId) != null);
            }
        }

        /// <summary>
        /// Called when a device must be checked for readonly attributes.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="fixtureElement">The fixture element.</param>
        /// <returns></returns>
        private static bool ShouldCheckDevice(RdmElement element, ZEY fixtureElement)
        {
            // Only root-device elements are compared; any other element yields false.
            if (element.Identifier != RdmModelElementTargetTextTranslator.Translate(RdmModelElementTarget.RdmRootDevice))
            {
                return false;
            }

            AUY softwareVersionAttr = element.GetAttribute(RdmDevice.SoftwareVersionId) as AUY;
            // Each attribute is compared only when present and of the expected type. A missing
            // attribute does not cause a mismatch, so an element without attributes returns true.
            if ((softwareVersionAttr != null) && (softwareVersionAttr.Value != fixtureElement.SoftwareVersion))
            {
                return false;
            }

            IUY footprintAttr = element.GetAttribute(RdmDevice.FootprintId) as IUY;
            if ((footprintAttr != null) && (footprintAttr.Value != fixtureElement.Footprint))
            {
                return false;
            }

            AUY deviceIdAttr = element.GetAttribute(RdmCommonBase.DeviceIdId) as AUY;
            if ((deviceIdAttr != null) && (deviceIdAttr.Value != fixtureElement.DeviceId))
            {
                return false;
            }

            JUY manufactureLabelAttr = element.GetAttribute(RdmDevice.ManufacturerLabelId) as JUY;
            if ((manufactureLabelAttr != null) && (manufactureLabelAttr.Value != fixtureElement.ManufacturerLabel))
            {
                return false;
            }

            JUY deviceModelIdAttr = element.GetAttribute(RdmDevice.DeviceModelLabelId) as JUY;
            if ((deviceModelIdAttr != null) && (deviceModelIdAttr.Value != fixtureElement.DeviceModelLabel))
            {
                return false;
            }

            AUY manfId = element.GetAttribute(RdmCommonBase.ManufaturerIdId) as AUY;
            if ((manfId != null) && (manfId.Value != fixtureElement.ManufacturerId))
            {
                return false;
            }

            JUY deviceLabelId = element.GetAttribute(RdmCommonBase.DeviceLabelId) as JUY;
            if ((deviceLabelId != null) && (deviceLabelId.Value != fixtureElement.DeviceLabel))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called when the discovery of the current root device is completed.
        /// </summary>
        private void CompleteDiscovery()
        {
            // The id is built field by field from the port and the current unique id; it addresses
            // the same root element as ToModelElementId elsewhere in this class.
            RdmModelElementId elementId = new RdmModelElementId(this.PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.RdmRootDevice) { PortId = this.PortDevice.PortId, ManufacturerId = this.CurrentUniqueId.ManufacturerId, DeviceId = this.CurrentUniqueId.DeviceId };

            this.RaiseDiscoveryCompleted(RdmModelManager.RunTimeModel.GetTopologyElement(elementId), this.PortDevice, DiscoveryType.UpdateDiscovery, this.m_isNewDevice);
        }

        /// <summary>
        /// Called when the discovery of the current root device starts.
        /// </summary>
        private void SendDiscoveryEvent()
        {
            RdmModelElementId elementId = new RdmModelElementId(this.PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.RdmRootDevice) { PortId = this.PortDevice.PortId, ManufacturerId = this.CurrentUniqueId.ManufacturerId, DeviceId = this.CurrentUniqueId.DeviceId };

            this.RaiseDiscoveryStarted(RdmModelManager.RunTimeModel.GetTopologyElement(elementId), this.PortDevice, DiscoveryType.UpdateDiscovery, this.m_isNewDevice);
        }

        /// <summary>
        /// Called when the discovery of a sub-device of the current root device starts.
        /// </summary>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        private void SendDiscoveryEvent(ushort subDeviceIndex)
        {
            RdmModelElementId elementId = new RdmModelElementId(this.PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.RdmSubDevice) { PortId = this.PortDevice.PortId, ManufacturerId = this.CurrentUniqueId.ManufacturerId, DeviceId = this.CurrentUniqueId.DeviceId, SubDeviceIndex = subDeviceIndex };

            // Sub-device events always pass false for the new-device flag; only the root carries
            // m_isNewDevice.
            this.RaiseDiscoveryStarted(RdmModelManager.RunTimeModel.GetTopologyElement(elementId), this.PortDevice, DiscoveryType.UpdateDiscovery, false);
        }

        /// <summary>
        /// Called when the discovery of a sub-device of the current root device is completed.
        /// </summary>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        private void CompleteDiscovery(ushort subDeviceIndex)
        {
            RdmModelElementId elementId = new RdmModelElementId(this.PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.RdmSubDevice) { PortId = this.PortDevice.PortId, ManufacturerId = this.CurrentUniqueId.ManufacturerId, DeviceId = this.CurrentUniqueId.DeviceId, SubDeviceIndex = subDeviceIndex };

            this.RaiseDiscoveryCompleted(RdmModelManager.RunTimeModel.GetTopologyElement(elementId), this.PortDevice, DiscoveryType.UpdateDiscovery, false);
        }

        /// <summary>
        /// Raises the device lost event.
        /// </summary>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        private void OnDeviceLost(ushort subDeviceIndex)
        {
            this.OnDeviceLost(new RdmDeviceLostEventArgs(new RdmIdentifier(this.CurrentUniqueId, subDeviceIndex), this.PortDevice));
        }

        /// <summary>
        /// Called when next root device event is invoked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RdmDeviceDiscoveryEventArgs" /> instance containing the event data.</param>
        private void OnNextRootDevice(object sender, RdmDeviceDiscoveryEventArgs e)
        {
            if (e.EventType == RdmDeviceDiscoveryEventType.DiscoveryCompleted)
            {
                RdmModelElementId elementId = e.Element.Id;

                if (elementId.IsSubDevice() && elementId.SubDeviceIndex.HasValue)
                {
                    this.m_discoveredSubDevices.Add(elementId.SubDeviceIndex.Value);
                }
                else if (elementId.IsRootDevice())
                {
                    // Subtracting the completed sub-devices leaves only the ones still missing
                    // when the root completes. For example, expected {1,2,3} with {1,3} completed
                    // leaves {2}.
                    this.m_lostSubDevices.ExceptWith(this.m_discoveredSubDevices);

                    foreach (ushort subDeviceIndex in this.m_lostSubDevices)
                    {
                        // Index 0 is the root and is never reported through this path.
                        if (subDeviceIndex > 0)
                        {
                            this.OnDeviceLost(subDeviceIndex);
                        }
                    }
                }
            }
        }
    }
}
