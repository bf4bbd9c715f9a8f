using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.SymplTrace;
using Torverex.Devices.Rdm.AbstractionLayer;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Configuration.Accessors;

namespace A
{
    /// <summary>
    /// Factory to create rdm abstraction task in Rdm layer.
    /// </summary>
    internal sealed class RdmFactory : IRdm, IRdmRootDeviceProvider, IRdmCommandSender, IRdmCommandBuilder
    {
        /// <summary>
        /// Pids are stored byte-swapped (see BuildCommand), so every range check swaps them back
        /// before comparing against these bounds.
        /// </summary>
        private const ushort FirstManufacturerPid = 0x8000; // first manufacturer specific pid
        private const ushort LastManufacturerPid = 0xFFDF; // last manufacturer specific pid

        private readonly IRdmAccessor rdmAccessor; // enqueue task to play them in rdm stack
        private readonly IRdmRuntimeModelAccessor runtimeModelAccessor; // find path in configuration
        private readonly SystemModel systemModel; // all busses
        private readonly IDevicesManager devicesManager; // all boxes

        /// <summary>
        /// Create a new <see cref="RdmFactory"/> instance.
        /// </summary>
        /// <param name="rdmAccessor"> is the runtime model accessor</param>
        /// <param name="runtimeModelAccessor">is the system model accessor that represents the configuration</param>
        /// <param name="systemModel">is the configuration</param>
        /// <param name="devicesManager">The manager of all boxes</param>
        public RdmFactory(
            IRdmAccessor rdmAccessor,
            IRdmRuntimeModelAccessor runtimeModelAccessor,
            SystemModel systemModel,
            IDevicesManager devicesManager)
        {
            if (rdmAccessor == null) throw new ArgumentNullException(nameof(rdmAccessor));
            if (runtimeModelAccessor == null) throw new ArgumentNullException(nameof(runtimeModelAccessor));
            if (systemModel == null) throw new ArgumentNullException(nameof(systemModel));
            if (devicesManager == null) throw new ArgumentNullException(nameof(devicesManager));

            this.rdmAccessor = rdmAccessor;
            this.runtimeModelAccessor = runtimeModelAccessor;
            this.systemModel = systemModel;
            this.devicesManager = devicesManager; 
        }

        /// <summary>
        /// Send a broadcast command on the whole network stack.
        /// </summary>
        /// <param name="command">is the command descriptor</param>
        public void SendBroadcast(IRdmCommand command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            // Manufacturer-specific pids cannot be sent to every manufacturer at once. This
            // overload always targets the broadcast manufacturer, so any pid in 0x8000..0xFFDF is
            // rejected.
            if (RdmEndian.SwapUInt16(command.Pid) >= FirstManufacturerPid
                && RdmEndian.SwapUInt16(command.Pid) <= LastManufacturerPid)
            {
                throw new InvalidOperationException(QIA.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            // With no sub-device set, SubDeviceIndex stays 0, so the command addresses the root
            // device.
            this.rdmAccessor.ScheduleCommand(
                new RdmDeviceId()
                {
                    DeviceId = RdmDeviceId.BroadcastDeviceId,
                    ManufacturerId = RdmDeviceId.BroadcastManufacturerId
                }, command);
        }

        /// <summary>
        /// Send a broadcast command to a whole manufacturer on the whole network stack.
        /// </summary>
        /// <param name="command">is the command descriptor</param>
        /// <param name="manufacturerId">is the manufacturer id</param>
        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            // A pid in the manufacturer range is refused only when the manufacturer is the
            // broadcast id. With a specific manufacturer id it is allowed.
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerId &&
                RdmEndian.SwapUInt16(command.Pid) >= FirstManufacturerPid &&
                RdmEndian.SwapUInt16(command.Pid) <= LastManufacturerPid)
            {
                throw new InvalidOperationException(QIA.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            this.rdmAccessor.ScheduleCommand(
                new RdmDeviceId()
                {
                    DeviceId = RdmDeviceId.BroadcastDeviceId,
                    ManufacturerId = manufacturerId
                },
                command);
        }

        /// <summary>
        /// Send a command to a whole device on the whole network stack.
        /// </summary>
        /// <param name="command">is the command descriptor</param>
        /// <param name="manufacturerId">is the manufacturer id</param>
        /// <param name="deviceId">is the device id</param>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            // The same manufacturer-pid rule applies to unicast: a broadcast manufacturer id with
            // a manufacturer pid is refused.
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerId &&
                RdmEndian.SwapUInt16(command.Pid) >= FirstManufacturerPid &&
                RdmEndian.SwapUInt16(command.Pid) <= LastManufacturerPid)
            {
                throw new InvalidOperationException(QIA.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            this.rdmAccessor.ScheduleCommand(
                new RdmDeviceId()
                {
                    DeviceId = deviceId,
                    ManufacturerId = manufacturerId
                }, command);
        }

        /// <summary>
        /// Send a command to a sub device on the whole network stack.
        /// </summary>
        /// <param name="command">is the command descriptor</param>
        /// <param name="manufacturerId">is the manufacturer id</param>
        /// <param name="deviceId">is the device id</param>
        /// <param name="subDeviceId">is the sub device id</param>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerId &&
                RdmEndian.SwapUInt16(command.Pid) >= FirstManufacturerPid &&
                RdmEndian.SwapUInt16(command.Pid) <= LastManufacturerPid)
            {
                throw new InvalidOperationException(QIA.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            this.rdmAccessor.ScheduleCommand(
                new RdmDeviceId()
                {
                    DeviceId = deviceId,
                    ManufacturerId = manufacturerId,
                    SubDeviceIndex = subDeviceId
                }, command);
        }

        /// <summary>
        /// Send a command to sub device on the whole network stack.
        /// </summary>
        /// <param name="command">is the command descriptor</param>
        /// <param name="rdmDeviceId">is the device id of that command</param>
        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (rdmDeviceId == null) throw new ArgumentNullException(nameof(rdmDeviceId));
            if (rdmDeviceId.ManufacturerId == RdmDeviceId.BroadcastManufacturerId &&
                RdmEndian.SwapUInt16(command.Pid) >= FirstManufacturerPid &&
                RdmEndian.SwapUInt16(command.Pid) <= LastManufacturerPid)
            {
                throw new InvalidOperationException(QIA.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            this.rdmAccessor.ScheduleCommand(
                new RdmDeviceId()
                {
                    DeviceId = rdmDeviceId.DeviceId,
                    ManufacturerId = rdmDeviceId.ManufacturerId,
                    SubDeviceIndex = rdmDeviceId.SubDeviceIndex
                }, command);
        }

        /// <summary>
        /// Finds a rdm root device by its manufacturer id and device id
        /// </summary>
        /// <param name="manufacturerId">the manufacturerId</param>
        /// <param name="deviceId">the device id</param>
        /// <returns>a rdm root device or null</returns>
        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            return this.runtimeModelAccessor.GetRootDevice(
                new RdmDeviceId()
                {
                    DeviceId = deviceId,
                    ManufacturerId = manufacturerId
                });
        }

        /// <summary>
        /// Query all rdm controllers
        /// </summary>
        public IRdmController[] Controllers
        {
            get
            {
                IList<IRdmController> services = new List<IRdmController>();
                // A controller is listed only when it has a system device and at least one output
                // with the RDM attribute present. Null entries are skipped.
                foreach (IManagedInterface managedInterface in this.devicesManager.GetInterfaces())
                {
                    if (managedInterface?.SystemDevice != null &&
                        HasRdmEnabledOutput(managedInterface.SystemDevice))
                    {
                        // Every call builds new controller objects, so instances from separate
                        // calls are not the same object.
                        services.Add(this.CreateController(managedInterface));
                    }
                }
                return services.ToArray();
            }
        }

        /// <summary>
        /// Query all root devices of all controllers.
        /// </summary>
        public IRdmRootDevice[] RootDevices
        {
            get
            {
                return this.runtimeModelAccessor.GetRootDevices();
            }
        }

        /// <summary>
        /// Get a controller by its ID
        /// </summary>
        /// <param name="controllerId">the system device id of the controller</param>
        /// <returns>a controller OR null</returns>
        public IRdmController GetControllerById(Guid controllerId)
        {
            foreach (IManagedInterface managedInterface in this.devicesManager.GetInterfaces())
            {
                if (managedInterface?.SystemDevice != null &&
                    controllerId.Equals(managedInterface.SystemDevice.ID))
                {
                    // Only the first interface whose system device id matches is returned.
                    return this.CreateController(managedInterface);
                }
            }

            return null;
        }

        /// <summary>
        /// Get a controller by its system device config
        /// </summary>
        /// <param name="controllerInfo">the controller "interface"</param>
        /// <returns>a controller OR null</returns>
        public IRdmController GetControllerByControllerInfo(IControllerInfo controllerInfo)
        {
            if (controllerInfo == null)
                throw new ArgumentNullException(nameof(controllerInfo));

            foreach (IManagedInterface managedInterface in this.devicesManager.GetInterfaces())
            {
                if (managedInterface?.SystemDevice != null)
                {
                    if (controllerInfo.Id.Equals(managedInterface.SystemDevice.ID))
                    {
                        return this.CreateController(managedInterface);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Get a controller by its name
        /// </summary>
        /// <param name="displayName">the display name of a configured system device</param>
        /// <returns>a controller OR null if not found</returns>
        public IRdmController GetControllerByDisplayName(string displayName)
        {
            if (displayName == null)
                throw new ArgumentNullException(nameof(displayName));

            foreach (IManagedInterface managedInterface in this.devicesManager.GetInterfaces())
            {
                if (managedInterface?.SystemDevice != null &&
                    displayName.Equals(managedInterface.SystemDevice.Name))
                {
                    return this.CreateController(managedInterface);
                }
            }

            return null;
        }

        /// <summary>
        /// Get a controller by its ip address (string form)
        /// </summary>
        /// <param name="ipAddress">the controller ip address</param>
        /// <returns>a controller OR null if not found</returns>
        public IRdmController GetControllerByIp(string ipAddress)
        {
            IPAddress result;
            // A null or unparsable string throws FormatException instead of returning null.
            if (!IPAddress.TryParse(ipAddress, out result))
            {
                throw new FormatException("Der Parameter ist keine IP-Adresse sondern " + ipAddress + ".");
            }

            return GetControllerByIp(result);
        }

        /// <summary>
        /// Get a controller by its ip address
        /// </summary>
        /// <param name="ipAddress">the controller ip address</param>
        /// <returns>a controller OR null if not found</returns>
        public IRdmController GetControllerByIp(IPAddress ipAddress)
        {
            foreach (IManagedInterface managedInterface in this.devicesManager.GetInterfaces())
            {
                // Interfaces without a live device configuration cannot be matched by address and
                // are skipped.
                IDeviceConfiguration deviceConfiguration = managedInterface?.LiveDevice?.DeviceConfiguration;

                if (deviceConfiguration != null)
                {
                    IPAddress ipAddressInterface = GetIpAddress(deviceConfiguration);
                    // Configuration types not covered by GetIpAddress give null here, so they
                    // never match.
                    if (ipAddress.Equals(ipAddressInterface))
                    {
                        return this.CreateController(managedInterface);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a port of a controller
        /// </summary>
        /// <param name="controllerId">the interface id of the controller</param>
        /// <param name="portIndex">the port on the controller zero based</param>
        /// <returns>MIGHT be NULL</returns>
        public IRdmPort GetPortById(Guid controllerId, uint portIndex)
        {
            return this.runtimeModelAccessor.GetPortById(controllerId, portIndex);
        }

        /// <summary>
        /// Gets a port of a controller
        /// </summary>
        /// <param name="controllerInfo">the controller</param>
        /// <param name="portIndex">the port on the controller zero based</param>
        /// <returns>MIGHT be NULL</returns>
        public IRdmPort GetPortByControllerInfo(IControllerInfo controllerInfo, uint portIndex)
        {
            // A null controllerInfo throws NullReferenceException here, because it is not checked
            // first.
            return this.runtimeModelAccessor.GetPortById(controllerInfo.Id, portIndex);
        }

        /// <summary>
        /// Gets a port of a controller
        /// </summary>
        /// <param name="ip">the ip of that controller</param>
        /// <param name="portIndex">the port on the controller zero based</param>
        /// <returns>a port or null</returns>
        public IRdmPort GetPortByIp(string ip, uint portIndex)
        {
            IRdmController controller = GetControllerByIp(ip);
            if (controller == null)
            {
                return null;
            }

            return this.runtimeModelAccessor.GetPortById(controller.Id, portIndex);
        }

        /// <summary>
        /// Gets a port of a controller
        /// </summary>
        /// <param name="controllerName">the name of the controller</param>
        /// <param name="portIndex">the port on the controller zero based</param>
        /// <returns>a port or null</returns>
        public IRdmPort GetPortByDisplayName(string controllerName, uint portIndex)
        {
            var controller = GetControllerByDisplayName(controllerName);
            if (controller == null)
            {
                return null;
            }

            return this.runtimeModelAccessor.GetPortById(controller.Id, portIndex);
        }
        
        /// <summary>
        /// Returns all ports of a universe
        /// </summary>
        /// <param name="universeId">the unique id of the universe</param>
        /// <returns>a non null array or collection of ports</returns>
        public IRdmPort[] GetPortsByUniverseId(Guid universeId)
        {
            IList<IRdmPort> ports = new List<IRdmPort>();
            var bus = this.systemModel.GetBus(universeId); // Get busso
            BusRole masterRole = bus?.GetRole(DmxBus.MasterRole); // Get Master nodes only

            if (masterRole != null)
            {
                foreach (BusInterface element in masterRole.Devices)
                {
                    // The controller is built for every master-role device, even those whose port
                    // is skipped below.
                    IRdmController rdmController = this.CreateController((IManagedInterface)this.devicesManager.GetManagedDevice(element.Device));
                    if (element.Descriptor.Type == DmxMasterBusInterface.Type)
                    {
                        // The presence of the attribute decides whether the port is listed; its
                        // value sets the RDM flag, as in CreateController.
                        if (element.GetAttribute(DmxMasterBusInterface.AttributeIsRdmEnabled) != null)
                        {
                            // The port index is the element's position among its device's DMX
                            // outputs.
                            ports.Add(new TUA(this.rdmAccessor, rdmController, this.runtimeModelAccessor, (uint)element.Device.FindDmxOutputs().IndexOf(element), element.GetAttribute(DmxMasterBusInterface.AttributeIsRdmEnabled).Value));
                        }
                    }
                }
            }

            return ports.ToArray();
        }

        /// <summary>
        /// Returns all ports of a universe
        /// </summary>
        /// <param name="universeName">the name of the universe</param>
        /// <returns>a non null array or collection of ports</returns>
        public IRdmPort[] GetPortsByUniverseName(string universeName)
        {
            IList<IRdmPort> ports = new List<IRdmPort>();
            foreach (Bus bus in systemModel.Busses) // Get busso
            {
                // Several busses may share the name; ports from all of them are collected.
                if (bus.Name.Equals(universeName))
                {
                    BusRole masterRole = bus.GetRole(DmxBus.MasterRole); // Get Master nodes only

                    if (masterRole != null)
                    {
                        foreach (BusInterface element in masterRole.Devices)
                        {
                            IRdmController rdmController = this.CreateController(this.devicesManager.GetManagedInterface((LiveDevice)this.devicesManager.GetManagedDevice(element.Device).LiveDevice));
                            if (element.Descriptor.Type == DmxMasterBusInterface.Type)
                            {
                                if (element.GetAttribute(DmxMasterBusInterface.AttributeIsRdmEnabled) != null)
                                {
                                    ports.Add(new TUA(this.rdmAccessor, rdmController, this.runtimeModelAccessor, (uint)element.Device.FindDmxOutputs().IndexOf(element), element.GetAttribute(DmxMasterBusInterface.AttributeIsRdmEnabled).Value));
                                }
                            }
                        }
                    }
                }
            }

            return ports.ToArray();
        }

        /// <summary>
        /// Convinient method to build a rdm device id.
        /// </summary>
        /// <param name="manufacturerId">the manufacturer Id of the root device.</param>
        /// <param name="deviceId">the device id of the root device.</param>
        /// <param name="subDeviceId">the sub device id of the device</param>
        /// <returns>a new valid instance of <see cref="IRdmDeviceId"/></returns>
        public IRdmDeviceId BuildDeviceId(ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            return new RdmDeviceId()
            {
                ManufacturerId = manufacturerId,
                DeviceId = deviceId,
                SubDeviceIndex = subDeviceId
            };
        }

        /// <summary>
        /// Convinient method to build a rdm command
        /// </summary>
        /// <param name="pid">the parameter id</param>
        /// <param name="isGetCommand">a value indicating whether this is a get or a set command</param>
        /// <param name="payload">the payload to send</param>
        public IRdmCommand BuildCommand(ushort pid, bool isGetCommand, byte[] payload)
        {
            return new RdmCommand()
            {
                Pid = RdmEndian.SwapUInt16(pid),
                IsGetCommand = isGetCommand,
                Payload = payload
            };
        }
        
        /// <summary>
        /// Convinient method to build a rdm command
        /// </summary>
        /// <param name="pid">the parameter id</param>
        /// <param name="isGetCommand">a value indicating whether this is a get or a set command</param>
        /// <param name="payload">the payload to send</param>
        public IRdmCommand BuildCommand(RdmPid pid, bool isGetCommand, byte[] payload)
        {
            return new RdmCommand()
            {
                Pid = RdmEndian.SwapUInt16((ushort)pid),
                IsGetCommand = isGetCommand,
                Payload = payload
            };
        }

        #region Helpers

        private static IPAddress GetIpAddress(IDeviceConfiguration a)
        {
            if (a == null) return null;
            if (a is ENet1DeviceConfiguration)
                return a.GetPropertyValue(ENet1DeviceConfiguration.IpAddressProperty);
            if (a is ENet2DeviceConfigurationLegacy)
                return a.GetPropertyValue(ENet2DeviceConfigurationLegacy.IpAddressProperty);
            if (a is ENet2DeviceConfigurationSympl)
                return a.GetPropertyValue(ENet2DeviceConfigurationSympl.IpAddressProperty);
            if (a is SymplTraceControllerDeviceConfiguration)
                return a.GetPropertyValue(SymplTraceControllerDeviceConfiguration.ReachableAddressProperty);
            return null;
        }

        private static bool HasRdmEnabledOutput(ISystemDevice systemDevice)
        {
            foreach (BusInterface busInterface in systemDevice.BusInterfaces)
            {
                if (busInterface.Descriptor.Type == DmxMasterBusInterface.Type)
                {
                    if (busInterface.GetAttribute(DmxMasterBusInterface.AttributeIsRdmEnabled) != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private IRdmController CreateController(IManagedInterface systemDevice)
        {
            // Each tuple holds the port index and whether RDM is enabled on that port.
            IList<Tuple<uint /*Root portMap*/, bool /*rdm enabled*/>> temp = new List<Tuple<uint, bool>>();
            uint portMap = 0;
            foreach (BusInterface busInterface in systemDevice.SystemDevice.FindDmxOutputs())
            {
                if (busInterface.Descriptor.Type == DmxMasterBusInterface.Type)
                {
                    AttributeAccessor<bool> rdmEnabled =
                        busInterface.GetAttribute(DmxMasterBusInterface.AttributeIsRdmEnabled);
                    if (rdmEnabled != null && rdmEnabled.Value)
                    {
                        temp.Add(new Tuple<uint, bool>(portMap, true));
                    }
                    else
                    {
                        temp.Add(new Tuple<uint, bool>(portMap, false));
                    }

                    // The port index counts only DMX master outputs. Other output types take no
                    // index, so the indices stay 0-based and contiguous among master outputs.
                    portMap++;
                }
            }

            // The display name is used when set; otherwise the live name is.
            return new RdmControllerService(systemDevice.DisplayName ?? systemDevice.LiveName, systemDevice.SystemDeviceID, this.rdmAccessor,
                this.runtimeModelAccessor, temp);
        }

        #endregion
    }
}
