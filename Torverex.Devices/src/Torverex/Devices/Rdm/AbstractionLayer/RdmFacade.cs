using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.SymplTrace;

namespace Torverex.Devices.Rdm.AbstractionLayer
{
    /// <exclude />
    internal sealed class RdmFacade : IRdm
    {
        #region Private Members

        /// <summary>Provides access to the underlining interface to send RDM commands.</summary>
        private readonly IRdmAccessor _accessor;
        /// <summary>Reference to the runtime model.</summary>
        private readonly IRdmRuntimeModelAccessor _runtimeModelAccessor;
        /// <summary>Reference to the managed system model.</summary>
        private readonly ISystemModel _systemModel;
        /// <summary>Reference to the managed device instances.</summary>
        private readonly IDevicesManager _deviceManager;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor of the <see cref="T:Torverex.Devices.Rdm.AbstractionLayer.RdmFacade"/> class.
        /// </summary>
        /// <param name="accessor">Provides access to the underlining interface to send RDM commands.</param>
        /// <param name="runtimeModelAccessor">Reference to the runtime model.</param>
        /// <param name="systemModel">Reference to the managed system model.</param>
        /// <param name="deviceManager">Reference to the managed device instances.</param>
        public RdmFacade(IRdmAccessor accessor, IRdmRuntimeModelAccessor runtimeModelAccessor, ISystemModel systemModel, IDevicesManager deviceManager)
        {
            // Each dependency is checked here so that a missing one fails at construction rather
            // than on the first lookup or send.
            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }
            if(runtimeModelAccessor ==null)
            {
                throw new ArgumentNullException("runtimeModelAccessor");
            }
            if(systemModel == null)
            {
                throw new ArgumentNullException("systemModel");
            }
            if(deviceManager == null)
            {
                throw new ArgumentNullException("deviceManager");
            }

            _accessor = accessor;
            _runtimeModelAccessor = runtimeModelAccessor;
            _systemModel = systemModel;
            _deviceManager = deviceManager;
        }

        #endregion

        /// <summary>
        /// Gets a list of all equipment controllers, configured for RDM.
        /// </summary>
        /// <value>A list of controllers.</value>
        public IRdmController[] Controllers
        {
            get
            {
                // The list is rebuilt on every read, so each call returns new controller wrappers
                // and callers should not compare controllers by reference.
                IList<IRdmController> controllers = new List<IRdmController>();
                foreach (var iface in _deviceManager.GetInterfaces())
                {
                    // Interfaces with no system device are skipped, as are devices without an
                    // RDM-enabled DMX master output, so an empty array means no controller can do
                    // device management.
                    if (iface?.SystemDevice != null &&
                        IsDmxDevice(iface.SystemDevice))
                    {
                        controllers.Add(RdmController(iface));
                    }
                }
                return controllers.ToArray();
            }
        }

        /// <summary>
        /// Gets a list of all root devices in all RDM controllers.
        /// </summary>
        /// <value>A list of root devices.</value>
        public IRdmRootDevice[] RootDevices { get => _runtimeModelAccessor.GetRootDevices(); }


        /// <summary>
        /// Sends an RDM command as broadcast via all rdm capable controllers.
        /// </summary>
        /// <param name="command">The command to be sent.</param>
        /// <remarks>There may be a minimal delay between this operation and the execution.</remarks>
        public void SendBroadcast(IRdmCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            // Pid is stored byte-swapped (see BuildCommand), so it is swapped back before the
            // range check. A pid in the manufacturer-specific range is rejected because every
            // device of every maker would receive it.
            if (command.Pid.SwapUInt16() >= RdmConstants.ManufacturerPidsFirst &&
                command.Pid.SwapUInt16() <= RdmConstants.ManufacturerPidsLast)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }


            // Both the manufacturer and device parts are set to their broadcast values, and no
            // sender id is passed, so the command is not limited to one controller.
            _accessor.ScheduleCommand(new RdmDeviceId() { DeviceId = RdmDeviceId.BroadcastDeviceIdAllRdmDevices, ManufacturerId = RdmDeviceId.BroadcastManufacturerIdAllRdmDevices }, command);
        }



        /// <summary>
        /// Sends an RDM command as broadcast via all rdm capable controllers of a specific manufacturer
        /// </summary>
        /// <param name="command">The command to be sent.</param>
        /// <param name="manufacturerId">The manufacturer id of the devices which shall receive this command.</param>
        /// <remarks>There may be a minimal delay between this operation and the execution.</remarks>
        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            // A manufacturer-specific pid is refused only when it goes to every maker; with a
            // concrete manufacturer id the same pid is allowed, because only that maker's devices
            // receive it.
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices &&
                 command.Pid.SwapUInt16() >= RdmConstants.ManufacturerPidsFirst &&
                command.Pid.SwapUInt16() <= RdmConstants.ManufacturerPidsLast)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }


            _accessor.ScheduleCommand(new RdmDeviceId() { DeviceId = RdmDeviceId.BroadcastDeviceIdAllRdmDevices, ManufacturerId = manufacturerId }, command);
        }

        /// <summary>
        /// Sends an RDM command as broadcast via all rdm capable controllers of a specific manufacturer and device
        /// </summary>
        /// <param name="command">The command to be sent.</param>
        /// <param name="manufacturerId">The manufacturer id of the device which shall receive this command.</param>
        /// <param name="deviceId">The device id of the devices which shall receive this command.</param>
        /// <remarks>There may be a minimal delay between this operation and the execution.</remarks>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            // The same manufacturer-pid rule as the broadcast overloads applies, because a device
            // id sent with the all-makers manufacturer id still reaches every maker.
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices &&
                 command.Pid.SwapUInt16() >= RdmConstants.ManufacturerPidsFirst &&
                command.Pid.SwapUInt16() <= RdmConstants.ManufacturerPidsLast)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }


            // SubDeviceIndex is left at its default of zero here.
            _accessor.ScheduleCommand(new RdmDeviceId() { DeviceId = deviceId, ManufacturerId = manufacturerId }, command);
        }

        /// <summary>
        /// Sends an RDM command via all rdm capable controllers.
        /// </summary>
        /// <param name="command">The command to be sent.</param>
        /// <param name="manufacturerId">The manufacturer id of the device which shall receive this command.</param>
        /// <param name="deviceId">The device id of the devices which shall receive this command.</param>
        /// <param name="subDeviceId">The sub device id of the devices which shall receive this command.</param>
        /// <remarks>There may be a minimal delay between this operation and the execution.</remarks>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices &&
                 command.Pid.SwapUInt16() >= RdmConstants.ManufacturerPidsFirst &&
                command.Pid.SwapUInt16() <= RdmConstants.ManufacturerPidsLast)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }


            _accessor.ScheduleCommand(new RdmDeviceId() { DeviceId = deviceId, ManufacturerId = manufacturerId, SubDeviceIndex = subDeviceId }, command);
        }


        /// <summary>
        /// Sends an RDM command via all rdm capable controllers.
        /// </summary>
        /// <param name="command">The command to be sent.</param>
        /// <param name="rdmDeviceId">The Id of the device which event shall receive this command. If this is a sub device the manufacture and device Ids have to be identical as they are configured in the device.</param>
        /// <remarks>There may be a minimal delay between this operation and the execution.</remarks>
        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            if(rdmDeviceId == null)
            {
                throw new ArgumentNullException(nameof(rdmDeviceId));
            }

            // rdmDeviceId is copied field by field into a new RdmDeviceId, so the accessor never
            // holds the caller's instance.
            if (rdmDeviceId.ManufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices &&
                 command.Pid.SwapUInt16() >= RdmConstants.ManufacturerPidsFirst &&
                command.Pid.SwapUInt16() <= RdmConstants.ManufacturerPidsLast)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            _accessor.ScheduleCommand(new RdmDeviceId()
            {
                DeviceId = rdmDeviceId.DeviceId,
                ManufacturerId = rdmDeviceId.ManufacturerId,
                SubDeviceIndex = rdmDeviceId.SubDeviceIndex
            }, command);
        }

        /// <summary>
        /// Gets a root device based by the specified id from all RDM controllers.
        /// </summary>
        /// <param name="manufacturerId">The manufacturer part of the device Id</param>
        /// <param name="deviceId">The device part of the device Id</param>
        /// <returns>Returns the root device for the specified id.</returns>
        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            // SubDeviceIndex stays zero, so the lookup is by the manufacturer and device parts
            // only.
            return _runtimeModelAccessor.GetRootDevice(new RdmDeviceId { DeviceId = deviceId, ManufacturerId = manufacturerId });
        }

        /// <summary>
        /// Returns a RDM controller by its id.
        /// </summary>
        /// <param name="controllerId">The Id of the controller.</param>
        /// <returns>Returns the <see cref="IRdmController" or null if the id was not assigned to any.></returns>
        public IRdmController GetControllerById(Guid controllerId)
        {
            foreach (var managedInterface in _deviceManager.GetInterfaces())
            {
                // Matching uses the system device id only and, unlike the Controllers property,
                // does not require an RDM-enabled output, so a non-RDM controller can be returned.
                // The first match wins.
                if (managedInterface?.SystemDevice != null && controllerId.Equals(managedInterface.SystemDevice.ID))
                {
                    return RdmController(managedInterface);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a RDM controller by the Interface <see cref="IControllerInfo"/>.
        /// </summary>
        /// <param name="controllerInfo">The Id of the controller.</param>
        /// <returns>Returns the <see cref="IRdmController" or null if the controllerInfo was not found.</returns>
        public IRdmController GetControllerByControllerInfo(IControllerInfo controllerInfo)
        {
            if(controllerInfo == null)
            {
                throw new ArgumentNullException("controllerInfo");
            }

            foreach (var managedInterface in _deviceManager.GetInterfaces())
            {
                if (managedInterface?.SystemDevice != null)
                {
                    // Only controllerInfo.Id is compared; the other members of IControllerInfo are
                    // ignored.
                    if (controllerInfo.Id.Equals(managedInterface.SystemDevice.ID))
                    {
                        return RdmController(managedInterface);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a RDM controller by its name.
        /// </summary>
        /// <param name="displayName">The name of the controller.</param>
        /// <returns>Returns the <see cref="IRdmController" or null if the name was not configured for any.></returns>
        public IRdmController GetControllerByDisplayName(string displayName)
        {
            if(displayName == null)
            {
                throw new ArgumentNullException("displayName");
            }
            foreach (var managedInterface in _deviceManager.GetInterfaces())
            {
                // The comparison is ordinal and case-sensitive against the system device name, not
                // against the display name used as the controller's Name.
                if (managedInterface?.SystemDevice != null && displayName.Equals(managedInterface.SystemDevice.Name))
                {
                    return RdmController(managedInterface);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets a RDM controller by its ip address.
        /// </summary>
        /// <param name="ipAddress">The ip address of the controller.</param>
        /// <returns>Returns the <see cref="IRdmController" or null if the ip address was not configured for any.></exception>
        public IRdmController GetControllerByIp(string ipAddress)
        {
            IPAddress ipAddressObject;
            // A null or unparsable string raises FormatException instead of returning null, so
            // only a well-formed address that matches no controller yields null.
            if (!IPAddress.TryParse(ipAddress, out ipAddressObject))
            {
                throw new FormatException(Strings.FormatException1 + ipAddress + Strings.FormatException2);
            }
            return GetControllerByIp(ipAddressObject);
        }

        /// <summary>
        /// Gets a RDM controller by its ip address.
        /// </summary>
        /// <param name="ipAddress">The ip address of the controller.</param>
        /// <returns>Returns the <see cref="IRdmController" or null if the ip address was not configured for any.></exception>
        public IRdmController GetControllerByIp(IPAddress ipAddress)
        {
            foreach (var managedInterface in _deviceManager.GetInterfaces())
            {
                // Interfaces with no live device or no configuration are skipped; GetIpAddress
                // yields null for unknown configuration types, and null never equals the address
                // searched for.
                var deviceConfiguration = managedInterface?.LiveDevice?.DeviceConfiguration;
                if (deviceConfiguration != null)
                {
                    var currentIpAddress = GetIpAddress(deviceConfiguration);
                    if (ipAddress.Equals(currentIpAddress))
                    {
                        return RdmController(managedInterface);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a RDM port by its controller id and dmx port index.
        /// The port can be used to load devices in the sub layer and to connect a <see cref="Torverex.Contracts.Dmx.IDmxWriter"/> for sending dmx data (e.g. for synchronisation issues).
        /// </summary>
        /// <param name="controllerId">The Id of the controller.</param>
        /// <param name="portIndex">The index of the dmx as RDM configured port.</param>
        /// <returns>Returns the <see cref="IRdmPort"/> or null if the controllerId or portIndex was not found.</returns>
        public IRdmPort GetPortById(Guid controllerId, byte portIndex)
        {
            return _runtimeModelAccessor.GetPortById(controllerId, portIndex);
        }

        /// <summary>
        /// Returns a RDM port by the controller Info (<see cref="IControllerInfo"/>) and dmx port index.
        /// The port can be used to load devices in the sub layer and to connect a <see cref="Torverex.Contracts.Dmx.IDmxWriter"/> for sending dmx data (e.g. for synchronisation issues).
        /// </summary>
        /// <param name="controllerInfo">The controller infor if a controller, which has a RDM interface.</param>
        /// <param name="portIndex">The index of the dmx as RDM configured port.</param>
        /// <returns>Returns the <see cref="IRdmPort"/> or null if the controllerInfo or portIndex was not found.</returns>
        public IRdmPort GetPortByControllerInfo(IControllerInfo controllerInfo, byte portIndex)
        {
            // controllerInfo is dereferenced without a check, so a null argument raises
            // NullReferenceException.
            return _runtimeModelAccessor.GetPortById(controllerInfo.Id, portIndex);
        }

        /// <summary>
        /// Returns a RDM port by the devices ip and dmx port index.
        /// The port can be used to load devices in the sub layer and to connect a <see cref="Torverex.Contracts.Dmx.IDmxWriter"/> for sending dmx data (e.g. for synchronisation issues).
        /// </summary>
        /// <param name="ip">The ip of the controller.</param>
        /// <param name="portIndex">The index of the dmx as RDM configured port.</param>
        /// <returns>Returns the <see cref="IRdmPort" or null if the controllerId or portIndex was not found.></returns>
        public IRdmPort GetPortByIp(string ip, byte portIndex)
        {
            var controller = GetControllerByIp(ip);
            if (controller == null)
            {
                return null;
            }
            // The port is resolved through the runtime model by the controller's id, so a port
            // index that this controller does not have returns whatever the model gives for it,
            // normally null.
            return _runtimeModelAccessor.GetPortById(controller.Id, portIndex);
        }

        /// <summary>
        /// Returns a RDM port by the controller display name and the given  dmx port index
        /// The port can be used to load devices in the sub layer and to connect a <see cref="Torverex.Contracts.Dmx.IDmxWriter"/> for sending dmx data (e.g. for synchronisation issues).
        /// </summary>
        /// <param name="controllerName">The named configured in the device management</param>
        /// <param name="portIndex">The index of the dmx as RDM configured port.</param>
        /// <returns>Returns the <see cref="IRdmPort" or null if the controller or portIndex was not found.></returns>
        public IRdmPort GetPortByDisplayName(string controllerName, byte portIndex)
        {
            var controller = GetControllerByDisplayName(controllerName);
            if (controller == null)
            {
                return null;
            }
            return _runtimeModelAccessor.GetPortById(controller.Id, portIndex);
        }

        /// <summary>
        /// Returns ports which belongs together because they are grouped by an universe
        /// </summary>
        /// <param name="universeId">The unique id of the universe.</param>
        /// <returns>Returns the <see cref="IRdmPort"> list or empty list if no port which is part of this universe exists or was not found.</returns>
        public IRdmPort[] GetPortsByUniverseId(Guid universeId)
        {
            IList<IRdmPort> rdmPorts = new List<IRdmPort>();
            // An unknown universe, or a bus without a master role, gives an empty array.
            var bus = _systemModel.GetBus(universeId);
            IBusRole busRole = bus?.GetRole(DmxBus.MasterRole);
            if(busRole != null)
            {
                foreach (var dmxBusInterface in busRole.Devices)
                {
                    // A wrapper is built for every master-role device before the RDM check, even
                    // for devices whose port is then skipped.
                    IRdmController rdmController = RdmController((IManagedInterface)_deviceManager.GetManagedDevice(dmxBusInterface.Device));
                    if (dmxBusInterface.Descriptor.Type == DmxMasterBusInterface.Type &&
                        dmxBusInterface.GetAttribute(DmxMasterBusInterface.AttributeIsRdmEnabled) != null)
                    {
                        // The port index is the position of this interface in the device's DMX
                        // outputs, so it counts non-RDM outputs too. If the interface is not
                        // found, IndexOf gives -1, which the byte cast turns into 255.
                        rdmPorts.Add(new RdmPort(_accessor, rdmController, _runtimeModelAccessor, (byte)dmxBusInterface.Device.FindDmxOutputs().IndexOf(dmxBusInterface)));
                    }
                }
            }
            return rdmPorts.ToArray();
        }

        /// <summary>
        /// Returns ports which belongs together because they are grouped by an universe
        /// </summary>
        /// <param name="universeName">The unique name of the universe.</param>
        /// <returns>Returns the <see cref="IRdmPort"> list or empty list if no port which is part of this universe exists or was not found.</returns>
        public IRdmPort[] GetPortsByUniverseName(string universeName)
        {
            IList<IRdmPort> rdmPorts = new List<IRdmPort>();
            // Bus names are compared exactly, and every bus with that name adds its ports, so
            // duplicate names merge into one array.
            foreach (var bus in _systemModel.Busses)
            {
                if(bus.Name.Equals(universeName))
                {
                    IBusRole busRole = bus.GetRole(DmxBus.MasterRole);
                    if (busRole != null)
                    {
                        foreach (var dmxBusInterface in busRole.Devices)
                        {
                            // The controller is resolved through the live device here, not the
                            // system device as in GetPortsByUniverseId.
                            IRdmController rdmController = RdmController(_deviceManager.GetManagedInterface(_deviceManager.GetManagedDevice(dmxBusInterface.Device).LiveDevice));
                            if (dmxBusInterface.Descriptor.Type == DmxMasterBusInterface.Type &&
                                dmxBusInterface.GetAttribute(DmxMasterBusInterface.AttributeIsRdmEnabled) != null)
                            {
                                rdmPorts.Add(new RdmPort(_accessor, rdmController, _runtimeModelAccessor, (byte)dmxBusInterface.Device.FindDmxOutputs().IndexOf(dmxBusInterface)));
                            }
                        }
                    }
                }
            }
            return rdmPorts.ToArray();
        }

        /// <summary>
        /// Creates a new rdm device id.
        /// </summary>
        /// <param name="manufacturerId">The manufacurer part of the device id. Value 0xffff means all RDM controllers</param>
        /// <param name="deviceId">The device part of the device id. Value 0xffffffff means all devices. Bit 32 means sub devices.</param>
        /// <param name="subDeviceId">The sub device part. Currently not used</param>
        /// <returns>Retruns a instance of <see cref="IRdmDeviceId"/></returns>
        public IRdmDeviceId BuildDeviceId(ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            // No validation is done here; the broadcast values 0xffff and 0xffffffff are passed
            // through unchanged.
            return new RdmDeviceId() { ManufacturerId = manufacturerId, DeviceId = deviceId, SubDeviceIndex = subDeviceId };
        }

        /// <summary>
        /// Creates a new tdm command instance.
        /// This method should be used to create new commands, as they can belong to a device depending layer.
        /// </summary>
        /// <param name="pid">The pid to be send.
        /// Use the class RdmPid to get standardized pids</param>
        /// <param name="isGetCommand">true if this command is an GET command, false if SET command.
        /// Master controllers may ignore this value except if it is an identify command, which does not need an payload.</param>
        /// <param name="payload">The payload of this command which is adapted to the value of the pid.
        /// The class RdmConstants gives direct support for constants discribed in the RDM-specification.</param>
        /// <returns>Returns an instance of the <see cref="Torverex.Contracts.Rdm.IRdmCommand"/></returns>
        public IRdmCommand BuildCommand(ushort pid, bool isGetCommand, byte[] payload)
        {
            // The pid is stored byte-swapped, and every send path swaps it back before range
            // checks. For example, 0x1000 is stored as 0x0010.
            return new RdmCommand() { Pid = pid.SwapUInt16(), IsGetCommand = isGetCommand, Payload = payload };
        }

        /// <summary>
        /// Creates a new tdm command instance.
        /// This method should be used to create new commands, as they can belong to a device depending layer.
        /// </summary>
        /// <param name="pid">The pid to be send.
        /// Use the class RdmPid to get standardized pids</param>
        /// <param name="isGetCommand">true if this command is an GET command, false if SET command.
        /// Master controllers may ignore this value except if it is an identify command, which does not need an payload.</param>
        /// <param name="payload">The payload of this command which is adapted to the value of the pid.
        /// The class RdmConstants gives direct support for constants discribed in the RDM-specification.</param>
        /// <returns>Returns an instance of the <see cref="Torverex.Contracts.Rdm.IRdmCommand"/></returns>
        public IRdmCommand BuildCommand(RdmPid pid, bool isGetCommand, byte[] payload)
        {
            // The enum is cast to its ushort value and swapped just like the raw-pid overload, so
            // both overloads produce identical commands.
            return new RdmCommand() { Pid = ((ushort)pid).SwapUInt16(), IsGetCommand = isGetCommand, Payload = payload };
        }
        #region Private Helpers

        private static IPAddress GetIpAddress(IDeviceConfiguration deviceConfiguration)
        {
            if (deviceConfiguration == null)
            {
                return null;
            }
            // The checks are type tests in order; the tracing controller reports its reachable
            // address rather than an IP property.
            if (deviceConfiguration is ENet1DeviceConfiguration)
            {
                return deviceConfiguration.GetPropertyValue(ENet1DeviceConfiguration.IpAddressProperty);
            }
            if (deviceConfiguration is ENet2DeviceConfigurationLegacy)
            {
                return deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationLegacy.IpAddressProperty);
            }
            if (deviceConfiguration is ENet2DeviceConfigurationSympl)
            {
                return deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.IpAddressProperty);
            }
            if (deviceConfiguration is SymplTraceControllerDeviceConfiguration)
            {
                return deviceConfiguration.GetPropertyValue(SymplTraceControllerDeviceConfiguration.ReachableAddressProperty);
            }
            return null;
        }

        /// <summary>
        /// Determines whether the specified device represents a dmx device which has at least one dmx master bus interface.
        /// </summary>
        /// <param name="device">A device instance, which may be represent a dmx device.</param>
        /// <returns>Returns true if the instance represents a dmx device and with at lease one master interface; otherwise false. </returns>
        private static bool IsDmxDevice(ISystemDevice device)
        {
            // This needs at least one master interface that carries the RDM-enabled attribute.
            // Only the attribute's presence is tested, not its value.
            foreach (var busInterface in device.BusInterfaces)
            {
                if(busInterface.Descriptor.Type == DmxMasterBusInterface.Type &&
                    busInterface.GetAttribute(DmxMasterBusInterface.AttributeIsRdmEnabled) != null)
                {
                    return true;
                }

            }
            return false;
        }

        private IRdmController RdmController(IManagedInterface iface)
        {
            IList<byte> outputsIndices = new List<byte>();
            byte i = 0;
            // The counter advances only for master outputs, so indices are dense over master
            // outputs. These indices can differ from the IndexOf positions used in the universe
            // lookups when other output types come first.
            foreach (var dmxOutput in iface.SystemDevice.FindDmxOutputs())
            {
                if (dmxOutput.Descriptor.Type == DmxMasterBusInterface.Type)
                {
                    outputsIndices.Add(i);
                    i++;
                }
            }

            // The display name falls back to the live name when it is null.
            return new RdmControllerWrapper(iface.DisplayName ?? iface.LiveName, iface.SystemDeviceID, _accessor, _runtimeModelAccessor, outputsIndices);
        }

        #endregion Private Helpers
    }
}
