/*
 * Keeps DMX interfaces in step with the interface map, the RDM manager and the RDM run-time model,
 * and keeps DMX bus settings consistent. An added interface with RDM-capable outputs is registered
 * with the RDM manager and gets a controller topology element plus one RDM device and port element
 * per output whose index fits a byte. Reports of connected RDM devices are reconciled against the
 * slave devices on the matching master's bus. Changes to a bus's Epix flag are pushed to its
 * masters as an output mode and set the channel limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using log4net;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Configuration.Accessors;
using A;

namespace Torverex.Devices.Interfaces.Dmx
{
    /// <summary>
    /// Repository for DMX controller.
    /// </summary>
    public sealed class DmxInterfaceRepository : FunctionalInterfaceRepository<IDmxInterface>
    {
        /// <summary>
        /// Used only for the 512-channel warnings below.
        /// </summary>
        private readonly ILog Log = LogManager.GetLogger("Interfaces", "Dmx");

        private readonly DevicesManager _devicesManager;
        private readonly DmxInterfaceMap _interfaceMap;
        private readonly SympholightRdmManager _rdmManager;
        private readonly IRdmRunTimeModel _runTimeModel;
        /// <summary>
        /// Fixture type looked up as ("RDM", "Dmx") at construction; every RdmLiveDevice created
        /// from a discovery report is given this type.
        /// </summary>
        private readonly ISystemDeviceType _brisaBexlerType;

        public DmxInterfaceRepository(
            SystemModel systemModel,
            DevicesManager devicesManager,
            FunctionalInterfaceProvider functionalInterfaceProvider,
            DmxInterfaceMap interfaceMap,
            SympholightRdmManager sympholightRdmManager)
            : base(systemModel, devicesManager, functionalInterfaceProvider)
        {
            this._devicesManager = devicesManager;
            this._interfaceMap = interfaceMap;
            this._rdmManager = sympholightRdmManager;
            // Captured once; every topology element added or removed below goes into this
            // instance.
            this._runTimeModel = this._rdmManager.ModelManager.RunTimeModel;
            this._brisaBexlerType = systemModel.FindFixtureDeviceType("RDM", "Dmx");
        }

        protected override void OnInterfaceAdded(IDmxInterface @interface)
        {
            // Every interface enters the map; the RDM steps that follow run only when
            // HasDeviceRdmMasters is true.
            this._interfaceMap.AddInterfaceToMap(@interface.Device, @interface);

            if (HasDeviceRdmMasters(@interface))
            {
                @interface.ConnectedRdmDevicesChanged += this.InterfaceConnectedRdmDevicesChanged;
                // The interface must derive from DmxInterfaceBase, otherwise the cast throws;
                // registration comes before the lookup below that asks the manager for this same
                // system device's entry.
                this._rdmManager.AddBrisaBexler((DmxInterfaceBase)@interface);

                var topologyElement = new RdmTopologyElement(
                    new RdmModelElementId(@interface.Device.ID, RdmModelElementTarget.Controller), DateTime.Now,
                    this._runTimeModel);
                this._runTimeModel.AddTopologyElement(topologyElement);

                // Uses the managed device's display name when the devices manager knows the
                // device, and the system device's own name otherwise.
                var deviceName = this._devicesManager.GetManagedDevice(@interface.Device)?.DisplayName ?? @interface.Device.Name;
                var deviceDetailsRdmElement = new RdmElement(DateTime.Now, RdmStaticDefs.DeviceDetails,
                    RdmParameterPriority.Always, this._runTimeModel, topologyElement);
                deviceDetailsRdmElement.AddAttribute(new RdmStringAttribute(RdmStaticDefs.DeviceDetails, this._runTimeModel, deviceDetailsRdmElement, deviceName, DateTime.Now));
                topologyElement.AddElement(deviceDetailsRdmElement);

                var brisaBexler = this._rdmManager.GetRdmBrisaBexler(this._rdmManager.GetBrisaBexlerBySystemDevice(@interface.Device));

                foreach (var @out in @interface.Device.FindDmxOutputs())
                {
                    var deviceState = new DmxRdmDeviceState();

                    if (brisaBexler != null)
                    {
                        var outputIndex = @out.GetDmxOutputIndex();

                        // The index becomes a byte port number, so outputs with index -1 or above
                        // 255 get no RDM device or port element.
                        if (outputIndex != -1 && outputIndex <= 255)
                        {
                            var rdmDevice = new DmxRdmDevice(deviceState, brisaBexler, (byte)outputIndex, this._rdmManager.DmxRdmModelRepository);
                            brisaBexler.AddRdmDevice(rdmDevice);

                            // Keyed as "<device ID>:<output index>", e.g. output 2 gives a key
                            // ending in ":2", so each output of a device has its own key.
                            this._rdmManager.AddRdmDevice($"{@interface.Device.ID}:{outputIndex}", rdmDevice);

                            // Port elements are keyed by the RDM manager entry's Guid plus the
                            // output index, unlike the controller element, which uses the system
                            // device ID.
                            var portTopologyElement = new RdmTopologyElement(
                                new RdmModelElementId(brisaBexler.Guid, RdmModelElementTarget.Port){PortId = (uint)outputIndex}, DateTime.Now,
                                this._runTimeModel);
                            this._runTimeModel.AddTopologyElement(portTopologyElement);

                            var devicePortIdElement = new RdmElement(DateTime.Now, RdmStaticDefs.PortId,
                                RdmParameterPriority.Once, this._runTimeModel, portTopologyElement);
                            portTopologyElement.AddElement(devicePortIdElement);

                            // Labels are one-based: output index 0 becomes "Output 1", index 3
                            // "Output 4"; the same text is stored as both port ID and port name.
                            var rdmDmxOutputPortAsString = $"Output {outputIndex + 1}";

                            devicePortIdElement.AddAttribute(new RdmStringAttribute(RdmStaticDefs.PortId, this._runTimeModel, devicePortIdElement,
                                rdmDmxOutputPortAsString, DateTime.Now));
                            devicePortIdElement.AddAttribute(new RdmStringAttribute(RdmStaticDefs.PortName, this._runTimeModel, devicePortIdElement,
                                rdmDmxOutputPortAsString, DateTime.Now));
                        }
                    }
                }
            }
        }

        protected override void OnInterfaceRemoved(IDmxInterface @interface)
        {
            // Removal does the RDM cleanup unconditionally, also for interfaces that had no RDM
            // outputs when they were added.
            this._interfaceMap.RemoveInterfaceFromMap(@interface);

            @interface.ConnectedRdmDevicesChanged -= this.InterfaceConnectedRdmDevicesChanged;
            this._rdmManager.RemoveBrisaBexler((DmxInterfaceBase)@interface);

            var topologyElementId = new RdmModelElementId(@interface.Device.ID, RdmModelElementTarget.Controller);
            // Removing by the controller ID is expected to drop the controller element; port
            // elements are keyed by the brisaBexler Guid and are not removed here.
            this._runTimeModel.RemoveTopologyElement(topologyElementId);
        }

        protected override void OnAttributeChanged(AttributeAccessorBase attribute)
        {
            base.OnAttributeChanged(attribute);

            if (attribute.Owner.Type == DmxMasterBusInterface.Type)
            {
                // Only master bus interfaces whose device is already in the repository's
                // dictionary are updated; others are ignored here.
                if (attribute.Owner is BusInterface busInterface && this._interfaces.TryGetValue(busInterface.Device, out var iface))
                {
                    // An Epix change recomputes the port type before the general update runs for
                    // the same attribute.
                    if (attribute.Descriptor == DmxMasterBusInterface.AttributeEpix)
                    {
                        iface.UpdatePortTypeFromBusInterface(busInterface);
                    }

                    iface.UpdateFromBusInterface(attribute);
                }
            }
            else if (attribute.Owner.Type == DmxBus.Type)
            {
                if (attribute.Descriptor == DmxBus.AttributeIsEpix)
                {
                    var bus = (Bus)attribute.Owner;
                    var isEpix = ((Torverex.Devices.Configuration.Accessors.BoolAttributeAccessor)attribute).Value;

                    SystemDevice master = null;

                    // Each master with an Epix attribute gets OptoOnly when the bus is Epix and
                    // Rs485Only otherwise; a master lacking the attribute is remembered instead,
                    // the last one found winning.
                    for (var r = 0; r < bus.Roles.Count; r++)
                    {
                        var role = bus.Roles[r];

                        foreach (var @interface in role.Devices)
                        {
                            if (@interface.Type == DmxMasterBusInterface.Type)
                            {
                                var attr = @interface.GetAttribute(DmxMasterBusInterface.AttributeEpix);

                                if (attr != null)
                                {
                                    attr.Value = (isEpix ? DmxOutputMode.OptoOnly : DmxOutputMode.Rs485Only);
                                }
                                else
                                {
                                    master = @interface.Device;
                                }
                            }
                        }
                    }

                    // With no such master the channel limit follows the flag, 512 when not Epix
                    // and Int32.MaxValue when Epix; otherwise the limit stays and a warning is
                    // logged if the bus already has more than 512 channels, e.g. 600.
                    if (master == null)
                    {
                        ((IntRangeAttributeAccessor)bus.GetAttribute(DmxBus.AttributeChannels)).MaxValue = !isEpix ? 512 : Int32.MaxValue;
                    }
                    else
                    {
                        if (bus.GetAttributeValue<int>(DmxBus.AttributeChannels) > 512)
                        {
                            this.Log.Warn($"Exceeded maximum of 512 DMX channels for bus '{bus.Name}' with master '{master.Name}'");
                        }
                    }
                }
            }
        }

        protected override void OnDeviceConnected(BusRole role, BusInterface busInterface)
        {
            base.OnDeviceConnected(role, busInterface);

            // When a DMX master bus interface joins a DMX bus, the bus's IsEpix value is copied
            // into its output mode the same way OnAttributeChanged does; a master without the
            // attribute on an Epix bus only triggers a warning.
            if (busInterface.Type == DmxMasterBusInterface.Type &&
                role.Bus != null && role.Bus.Type == DmxBus.Type)
            {
                var isEpix = role.Bus.GetAttributeValue<bool>(DmxBus.AttributeIsEpix);
                var attr = busInterface.GetAttribute(DmxMasterBusInterface.AttributeEpix);

                if (attr != null)
                {
                    attr.Value = (isEpix ? DmxOutputMode.OptoOnly : DmxOutputMode.Rs485Only);
                }
                else if (isEpix)
                {
                    this.Log.Warn($"Exceeded maximum of 512 DMX channels for bus '{role.Bus.Name}' with master '{busInterface.Device.Name}'");
                }
            }
        }

        /// <summary>
        /// Reconciles the live slave devices on one port's bus with the RDM devices now reported
        /// for that port. The port ID picks the master bus interface by position, and ports beyond
        /// the master count are ignored; a master not yet on a bus gets a new live DMX bus with
        /// itself in the master role.
        /// </summary>
        private void InterfaceConnectedRdmDevicesChanged(object sender, ConnectedRdmDevicesChangedEventArgs e)
        {
            if (sender is DmxInterfaceBase @interface)
            {
                var connectedDevices = @interface.GetConnectedDevices(e.PortId);
                var masters = @interface.LiveInterface.GetInterfaces(DmxMasterBusInterface.Type);

                if (e.PortId < masters.Count)
                {
                    var master = masters[e.PortId];

                    if (master != null)
                    {
                        LiveBus bus;

                        if (master.BusConnection == null)
                        {
                            bus = new LiveBus(this._devicesManager, DmxBus.Type);
                            bus.GetRole(DmxBus.MasterRole).Connect(master);
                        }
                        else
                        {
                            bus = master.BusConnection.Bus;
                        }

                        var slaveRole = bus.GetRole(DmxBus.SlaveRole);
                        var devices = new List<RdmLiveDevice>();
                        var toRemove = new List<RdmLiveDevice>();
                        // Starts as the full report; each existing slave whose DeviceInfo matches
                        // (by Equals) consumes one entry, and unmatched slaves go to toRemove.
                        // E.g. slaves A, B and report A, C: A stays, B is removed, C is created.
                        var toCreate = new List<RdmDeviceInfo>(connectedDevices);

                        foreach (var slaveInterface in slaveRole.Devices)
                        {
                            // Every device in the slave role must be an RdmLiveDevice, otherwise
                            // this cast throws.
                            var index = toCreate.IndexOf(((RdmLiveDevice)slaveInterface.Device).DeviceInfo);

                            if (index != -1)
                            {
                                toCreate.RemoveAt(index);
                            }
                            else
                            {
                                toRemove.Add((RdmLiveDevice)slaveInterface.Device);
                            }
                        }

                        for (var r = 0; r < toRemove.Count; r++)
                        {
                            var device = toRemove[r];
                            var slaveInterface = device.FindSoleInterface(DmxSlaveBusInterface.Type);

                            // Devices for which FindSoleInterface returns null are neither removed
                            // from the manager nor disconnected.
                            if (slaveInterface != null)
                            {
                                this._devicesManager.RemoveLiveDevice(device);
                                slaveRole.Disconnect(slaveInterface);
                            }
                        }

                        for (var i = 0; i < toCreate.Count; i++)
                        {
                            var deviceInfo = toCreate[i];
                            devices.Add(new RdmLiveDevice(this._devicesManager, deviceInfo, @interface, this._brisaBexlerType));
                        }

                        for (var d = 0; d < devices.Count; d++)
                        {
                            var device = devices[d];
                            var slaveInterface = device.FindSoleInterface(DmxSlaveBusInterface.Type);

                            // New devices are all built first; each is then connected to the bus
                            // before being added to the devices manager, and devices without a
                            // slave interface are skipped.
                            if (slaveInterface != null)
                            {
                                slaveRole.Connect(slaveInterface);
                                this._devicesManager.AddLiveDevice(device, device.SystemDeviceType);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any DMX output has an attribute with the IsRdmEnabled
        /// descriptor; only the attribute's presence is checked, not its value, and a device with
        /// no outputs gives false.
        /// </summary>
        private static bool HasDeviceRdmMasters(IDmxInterface @interface)
        {
            var masters = @interface.Device.FindDmxOutputs();

            for (var o = 0; o < masters.Count; o++)
            {
                var @out = masters[o];

                for (var a = 0; a < @out.Attributes.Count; a++)
                {
                    if (@out.Attributes[a].Descriptor == DmxMasterBusInterface.AttributeIsRdmEnabled)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
