/*
 * Keeps a DMX interface map and an RDM runtime model in step with DMX interfaces as they are added
 * and removed, and mirrors RDM discovery results onto live buses. Every added interface goes into
 * the map, but only one that implements IDmxRdmInterface and has an output carrying the
 * RDM-enabled attribute is registered with the RDM manager as a controller. That controller gets a
 * topology element with a name element, and one port device and port element for each output whose
 * index fits a byte. Removal drops the map entry and, for RDM interfaces, the event subscription,
 * the controller and its topology element. The discovery handler compares the reported devices
 * with the slave devices on the port's bus, creating the bus if needed. Endpoints created before
 * Initialize runs get a null fixture device type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.Dmx;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.StateMachine;

namespace A
{
    internal sealed class DmxInterfaceRepository : FunctionalInterfaceRepository<IDmxInterface>, IDmxInterfaceRepository
    {
        private readonly IDevicesManager devicesManager;
        private readonly DmxInterfaceMap interfaceMap;
        private readonly SympholightRdmManager rdmManager;
        private readonly IRdmRunTimeModel runTimeModel;
        /// <summary>
        /// Assigned only by Initialize and passed to every LiveRdmEndpoint that the discovery
        /// handler creates.
        /// </summary>
        private ISystemDeviceType fixtureDeviceType;
        private readonly log4net.ILog Log = log4net.LogManager.GetLogger(LFD.K(1023), LFD.K(61250));

        public DmxInterfaceRepository(ISystemModel systemModel, IDevicesManager devicesManager, FunctionalInterfaceProvider interfaceProvider, DmxInterfaceMap interfaceMap, SympholightRdmManager rdmManager)
            : base(systemModel, devicesManager, interfaceProvider)
        {
            this.devicesManager = devicesManager;
            this.interfaceMap = interfaceMap;
            this.rdmManager = rdmManager;
            // The runtime model is taken once here, and all topology elements are added to and
            // removed from this one instance.
            runTimeModel = this.rdmManager.ModelManager.RunTimeModel;
        }

        public void Initialize()
        {
            fixtureDeviceType = Model.FindFixtureDeviceType(LFD.K(38628), LFD.K(60944));
        }

        protected override void OnInterfaceAdded(IDmxInterface dmxInterface)
        {
            ISystemDevice device = dmxInterface.Device;
            // The map entry is made for every interface before the RDM checks, so interfaces
            // without RDM still appear in the map.
            interfaceMap.Add(device, dmxInterface);
            // Only the presence of the RDM-enabled attribute on some output is checked, not its
            // value.
            if (!HasRdmEnabledOutput(dmxInterface))
            {
                return;
            }

            IDmxRdmInterface rdmInterface = dmxInterface as IDmxRdmInterface;
            if (rdmInterface == null)
            {
                return;
            }

            rdmInterface.ConnectedRdmDevicesChanged += OnConnectedRdmDevicesChanged;
            rdmManager.AddControllerDevice((TorverexDmxRdmInterface)dmxInterface);

            // The controller element is keyed by device ID with the Controller target, which is
            // the same key OnInterfaceRemoved removes.
            RdmTopologyElement deviceElement = new RdmTopologyElement(new RdmModelElementId(device.ID, RdmModelElementTarget.Controller), DateTime.Now, runTimeModel);
            runTimeModel.AddTopologyElement(deviceElement);

            // The managed device's DisplayName is used when there is one; if there is no managed
            // device or its name is null, the system device name is used.
            string displayName = devicesManager.GetManagedDevice(device)?.DisplayName ?? device.Name;
            RdmElement nameElement = new RdmElement(DateTime.Now, LFD.K(9636), RdmParameterPriority.Always, runTimeModel, deviceElement);
            nameElement.AddAttribute(new RdmStringAttribute(LFD.K(9636), runTimeModel, nameElement, displayName, DateTime.Now, false, null));
            deviceElement.AddElement(nameElement);

            // If no controller is found, every output is skipped, so the controller element exists
            // without any ports.
            RdmControllerDevice controller = rdmManager.GetControllerDevice(rdmManager.GetBrisaBexlerBySystemDevice(device));
            foreach (IBusInterface output in SystemModelDmxExtensionMethods.FindDmxOutputs(device))
            {
                RdmStateContext portData = new RdmStateContext();
                if (controller == null)
                {
                    continue;
                }

                int portIndex = SystemModelDmxExtensionMethods.GetDmxOutputIndex(output);
                // The index is cast to byte below, so -1 and values above 255 are skipped; 256
                // would otherwise wrap to 0 and collide with port 0.
                if (portIndex == -1 || portIndex > 255)
                {
                    continue;
                }

                RdmPortDevice port = new RdmPortDevice(portData, controller, (byte)portIndex, rdmManager.NextInternalPropertyId);
                controller.AddPort(port);
                // Stored under the key that the manager builds for every lookup by controller and index.
                rdmManager.AddPortDevice(SympholightRdmManager.CreateUniquePortIdentifierString(device.ID, (byte)portIndex), port);

                // Port elements are keyed by the controller's Guid and the port byte, not by the
                // system device ID used for the controller element.
                RdmTopologyElement portElement = new RdmTopologyElement(new RdmModelElementId(controller.Guid, RdmModelElementTarget.Port) { PortId = (byte)portIndex }, DateTime.Now, runTimeModel);
                runTimeModel.AddTopologyElement(portElement);

                RdmElement portIdElement = new RdmElement(DateTime.Now, RdmStaticDefs.PortId, RdmParameterPriority.Once, runTimeModel, portElement);
                portElement.AddElement(portIdElement);

                // The name is built from the one-based index, so output index 0 is formatted with
                // 1; the same string fills both the PortId and PortName attributes.
                string portName = string.Format(LFD.K(60951), portIndex + 1);
                portIdElement.AddAttribute(new RdmStringAttribute(RdmStaticDefs.PortId, runTimeModel, portIdElement, portName, DateTime.Now, false, null));
                portIdElement.AddAttribute(new RdmStringAttribute(RdmStaticDefs.PortName, runTimeModel, portIdElement, portName, DateTime.Now, false, null));
            }
        }

        protected override void OnInterfaceRemoved(IDmxInterface dmxInterface)
        {
            interfaceMap.Remove(dmxInterface);
            IDmxRdmInterface rdmInterface = dmxInterface as IDmxRdmInterface;
            if (rdmInterface != null)
            {
                rdmInterface.ConnectedRdmDevicesChanged -= OnConnectedRdmDevicesChanged;
                rdmManager.RemoveControllerDevice((TorverexDmxRdmInterface)dmxInterface);
                runTimeModel.RemoveTopologyElement(new RdmModelElementId(dmxInterface.Device.ID, RdmModelElementTarget.Controller));
            }
        }

        protected override void OnDeviceConnected(IBusRole role, IBusInterface busInterface)
        {
            // The base handling always runs first; the Epix handling below applies only to a DMX
            // master interface on a DMX bus.
            base.OnDeviceConnected(role, busInterface);
            if (busInterface.Type != DmxMasterBusInterface.Type || role.Bus == null || role.Bus.Type != DmxBus.Type)
            {
                return;
            }

            // The bus's Epix flag is copied into the interface's output mode when the interface
            // has that attribute; otherwise it can only be reported, and only when the bus is
            // Epix.
            bool isEpix = role.Bus.GetAttributeValue<bool>(DmxBus.AttributeIsEpix);
            IAttributeAccessor<DmxOutputMode> outputMode = busInterface.GetAttribute<DmxOutputMode>(DmxMasterBusInterface.AttributeEpix);
            if (outputMode != null)
            {
                outputMode.Value = isEpix ? DmxOutputMode.Epix : DmxOutputMode.Dmx;
                return;
            }

            if (isEpix)
            {
                Log.Warn(string.Format(LFD.K(60968), role.Bus.Name, 512, busInterface.Device.Name));
            }
        }

        private void OnConnectedRdmDevicesChanged(object sender, ConnectedRdmDevicesChangedEventArgs e)
        {
            TorverexDmxRdmInterface rdmInterface = sender as TorverexDmxRdmInterface;
            if (rdmInterface == null)
            {
                return;
            }

            // The event's PortId is also used as an index into the live DMX master interfaces, so
            // a port beyond that list is ignored.
            ReadOnlyCollection<RdmDeviceInfo> connectedDevices = rdmInterface.GetConnectedDevices(e.PortId);
            ReadOnlyCollection<ILiveBusInterface> outputs = rdmInterface.LiveInterface.GetInterfaces(DmxMasterBusInterface.Type);
            if (e.PortId >= outputs.Count)
            {
                return;
            }

            ILiveBusInterface output = outputs[e.PortId];
            if (output == null)
            {
                return;
            }

            ILiveBus bus;
            // An unconnected output gets a new bus with the output as master, so there is a slave
            // role to attach discovered devices to.
            if (output.BusConnection == null)
            {
                bus = new LiveBus(devicesManager, DmxBus.Type);
                bus.GetRole(DmxBus.MasterRole).Connect(output);
            }
            else
            {
                bus = output.BusConnection.Bus;
            }

            ILiveBusRole slaveRole = bus.GetRole(DmxBus.SlaveRole);
            List<LiveRdmEndpoint> addedDevices = new List<LiveRdmEndpoint>();
            List<LiveRdmEndpoint> removedDevices = new List<LiveRdmEndpoint>();
            List<RdmDeviceInfo> newDeviceInfos = new List<RdmDeviceInfo>(connectedDevices);
            List<ILiveBusInterface> slaves = slaveRole.Devices.ToList();

            // Each current slave whose DeviceInfo is in the reported list takes that entry out of
            // the list, and unmatched slaves are marked for removal. For example, slaves A and B
            // with reported devices B and C leave A to remove and C to add, while B stays
            // connected.
            for (int i = slaves.Count - 1; i >= 0; i--)
            {
                ILiveBusInterface slave = slaves[i];
                if (slave == null)
                {
                    continue;
                }

                LiveRdmEndpoint slaveDevice = (LiveRdmEndpoint)slave.Device;
                int index = newDeviceInfos.IndexOf(slaveDevice.DeviceInfo);
                if (index != -1)
                {
                    newDeviceInfos.RemoveAt(index);
                }
                else
                {
                    removedDevices.Add(slaveDevice);
                }
            }

            foreach (LiveRdmEndpoint removedDevice in removedDevices)
            {
                // A removed endpoint without a sole slave interface is neither unregistered nor
                // disconnected.
                ILiveBusInterface slaveInterface = removedDevice.FindSoleInterface(DmxSlaveBusInterface.Type);
                if (slaveInterface != null)
                {
                    devicesManager.RemoveLiveDevice(removedDevice);
                    slaveRole.Disconnect(slaveInterface);
                }
            }

            foreach (RdmDeviceInfo deviceInfo in newDeviceInfos)
            {
                if (deviceInfo != null)
                {
                    // Null entries in the reported list are skipped.
                    addedDevices.Add(new LiveRdmEndpoint(devicesManager, deviceInfo, rdmInterface, fixtureDeviceType));
                }
            }

            foreach (LiveRdmEndpoint addedDevice in addedDevices)
            {
                // A new endpoint is connected first and then registered with the devices manager,
                // the reverse of the removal order; one without a sole slave interface is dropped.
                ILiveBusInterface slaveInterface = addedDevice.FindSoleInterface(DmxSlaveBusInterface.Type);
                if (slaveInterface != null)
                {
                    slaveRole.Connect(slaveInterface);
                    devicesManager.AddLiveDevice(addedDevice, addedDevice.SystemDeviceType);
                }
            }
        }

        /// <summary>
        /// Returns true at the first output that carries the RDM-enabled descriptor, and false for
        /// a device with no DMX outputs.
        /// </summary>
        private static bool HasRdmEnabledOutput(IDmxInterface dmxInterface)
        {
            List<IBusInterface> outputs = SystemModelDmxExtensionMethods.FindDmxOutputs(dmxInterface.Device);
            for (int i = 0; i < outputs.Count; i++)
            {
                IBusInterface output = outputs[i];
                for (int j = 0; j < output.Attributes.Count; j++)
                {
                    if (output.Attributes[j].Descriptor == DmxMasterBusInterface.AttributeIsRdmEnabled)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
