using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.SymplTrace;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Logic.Scheduler.Tasks;

namespace Torverex.Devices.Rdm.AbstractionLayer
{
    /// <summary>
    /// Script-facing RDM entry point. Lookups build new controller and port wrappers on every call.
    /// Commands are only queued through the accessor and are not sent directly.
    /// </summary>
    sealed class Rdm : IRdm, IRdmRootDeviceProvider, IRdmCommandSender, IRdmCommandBuilder
    {
        private readonly IRdmAccessor _rdmAccessor;
        private readonly IRdmRuntimeModelAccessor _rdmRuntimeModelAccessor;
        private readonly ISystemModel _systemModel;
        private readonly IDevicesManager _devicesManager;


        public Rdm(IRdmAccessor rdmAccessor, IRdmRuntimeModelAccessor rdmRuntimeModelAccessor,
            ISystemModel systemModel, IDevicesManager devicesManager)
        {
            // All four dependencies are required. A null one fails here instead of at the first
            // lookup.
            if (rdmAccessor == null) throw new ArgumentNullException("rdmAccessor");
            if (rdmRuntimeModelAccessor == null) throw new ArgumentNullException("rdmRuntimeModelAccessor");
            if (systemModel == null) throw new ArgumentNullException("systemModel");
            if (devicesManager == null) throw new ArgumentNullException("devicesManager");

            this._rdmAccessor = rdmAccessor;
            this._rdmRuntimeModelAccessor = rdmRuntimeModelAccessor;
            this._systemModel = systemModel;
            this._devicesManager = devicesManager;
        }

        /// <summary>
        /// A list with all RDM controllers which are known to the Mediaserver.
        /// </summary>
        public IRdmController[] Controllers
        {
            // A new array of new controller objects is built on each read, so references taken
            // from earlier reads are not updated.
            get
            {
                var controllers = new List<IRdmController>();

                foreach (var managedDevice
                in _devicesManager.GetInterfaces())
                {
                    // Null entries and devices without a system device are skipped. Only devices
                    // with an RDM-enabled DMX master output count as controllers.
                    if (managedDevice?.SystemDevice != null &&
                        IsRdmController(managedDevice.SystemDevice))
                        controllers.Add(CreateRdmController(managedDevice));
                }
                return controllers.ToArray();
            }
        }

        /// <summary>
        /// A list of all fixtures detected on the devices bus.
        /// </summary>
        public IRdmRootDevice[] RootDevices
        {
            get { return _rdmRuntimeModelAccessor.GetRootDevices(); }
        }

        /// <summary>
        /// This method sends a RDM command to every device on the bus.
        /// </summary>
        /// <param name="command">The command which should be send to the devices.</param>        
        public void SendBroadcast(IRdmCommand command)
        {
            if (command == null) { throw new ArgumentNullException("command"); }
            // Command PIDs are stored byte-swapped, so they are swapped back before the range
            // test. Example: PID 0x8001 is stored as 0x0180 and swaps back to 0x8001. It falls
            // inside the manufacturer-specific range 0x8000–0xFFDF and is rejected for an
            // all-manufacturer broadcast.
            if (RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }
            // Both device and manufacturer are set to their broadcast ids, so every device on the
            // bus is addressed.
            _rdmAccessor.ScheduleCommand(new RdmDeviceId
            {
                DeviceId = RdmDeviceId.BroadcastDeviceIdAllRdmDevices,
                ManufacturerId = RdmDeviceId.BroadcastManufacturerIdAllRdmDevices
            }, command);
        }

        /// <summary>
        /// This method sends a RDM command to every device on the bus which has the provided manufacturerId.
        /// </summary>
        /// <param name="command">The command which should be send to the devices.</param>
        /// <param name="manufacturerId">The manufacturerId of the devices which should receive the command.</param>
        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            if (command == null) { throw new ArgumentNullException("command"); }
            // Manufacturer-specific PIDs are allowed when a concrete manufacturer is targeted,
            // because only that manufacturer's devices receive them.
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices
                && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }
            _rdmAccessor.ScheduleCommand(new RdmDeviceId
            {
                DeviceId = RdmDeviceId.BroadcastDeviceIdAllRdmDevices,
                ManufacturerId = manufacturerId
            }, command);
        }

        /// <summary>
        /// This method sends a RDM command to the device with the provided deviceId and manufacturerId.
        /// </summary>
        /// <param name="command">The command which should be send to the device.</param>
        /// <param name="manufacturerId">The manufacturerId of the device which should receive the command.</param>
        /// <param name="deviceId">The deviceId of the device which should receive the command.</param>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            if (command == null) { throw new ArgumentNullException("command"); }
            // The same PID rule applies to unicast: a manufacturer-specific PID is refused only
            // when the manufacturer id is the broadcast id.
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices
                && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }
            _rdmAccessor.ScheduleCommand(new RdmDeviceId
            {
                DeviceId = deviceId,
                ManufacturerId = manufacturerId
            }, command);
        }

        /// <summary>
        /// This method sends a RDM command to the device with the provided deviceId and manufacturerId.
        /// </summary>
        /// <param name="command">The command which should be send to the device.</param>
        /// <param name="manufacturerId">The manufacturerId of the device which should receive the command.</param>
        /// <param name="deviceId">The deviceId of the device which should receive the command.</param>
        /// <param name="subDeviceId">The subDeviceId of the device or subdevice which should receive the command.</param>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            if (command == null) { throw new ArgumentNullException("command"); }
            // The same PID rule as above. This overload also addresses a subdevice.
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices
                && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }
            _rdmAccessor.ScheduleCommand(new RdmDeviceId
            {
                DeviceId = deviceId,
                ManufacturerId = manufacturerId,
                SubDeviceIndex = subDeviceId
            }, command);
        }

        /// <summary>
        /// This method sends an RdmCommand to every Device with the provided RdmDeviceId.
        /// </summary>
        /// <param name="command">The RdmCommand which should be send to the device.</param>
        /// <param name="rdmDeviceId">The RdmDeviceId which should receive the command.</param>
        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            if (command == null)
            { throw new ArgumentNullException("command"); }
            if (rdmDeviceId == null)
            { throw new ArgumentNullException("rdmDeviceId"); }

            // The PID rule is checked against the id as given, before it is copied.
            if (rdmDeviceId.ManufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices
                && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            // The values are copied into a new id, so later changes to the caller's object do not
            // change the queued target.
            _rdmAccessor.ScheduleCommand(new RdmDeviceId
            {
                DeviceId = rdmDeviceId.DeviceId,
                ManufacturerId = rdmDeviceId.ManufacturerId,
                SubDeviceIndex = rdmDeviceId.SubDeviceIndex
            }, command);
        }

        /// <summary>
        /// This method gets the root device with the provided uid.
        /// </summary>
        /// <param name="manufacturerId"> The ManufacturerId of the device.</param>
        /// <param name="deviceId"> The DeviceId of the device.</param>
        /// <returns>The root device if found; null otherwise.</returns>
        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            // The subdevice index is left at its default, so the lookup addresses the root device.
            return _rdmRuntimeModelAccessor.GetRootDevice(new RdmDeviceId()
            {
                DeviceId = deviceId,
                ManufacturerId = manufacturerId
            });
        }

        /// <summary>
        /// This method gets a RDM controller with the provided guid.
        /// </summary>
        /// <param name="controllerId">The guid of the controller.</param>
        /// <returns>The controller if found; null otherwise.</returns>
        public IRdmController GetControllerById(Guid controllerId)
        {
            // Returns the first match. The controller is rebuilt from the managed interface each
            // time.
            foreach (var managedDevice in _devicesManager.GetInterfaces())
            {
                if (managedDevice?.SystemDevice != null
                    && controllerId.Equals(managedDevice.SystemDevice.ID))
                {
                    return CreateRdmController(managedDevice);
                }
            }
            return null;
        }

        /// <summary>
        /// This method gets an rdm controller with the provided ControllerInfo.
        /// </summary>
        /// <param name="controllerInfo">The controller info.</param>
        /// <returns>The controller if found; null otherwise.</returns>
        public IRdmController GetControllerByControllerInfo(IControllerInfo controllerInfo)
        {
            if (controllerInfo == null)
            { throw new ArgumentNullException("controllerInfo"); }

            foreach (var managedDevice in _devicesManager.GetInterfaces())
            {
                // Null entries and entries without a system device are skipped instead of failing
                // the search.
                if ((managedDevice)?.SystemDevice != null)
                {
                    if (controllerInfo.Id.Equals(managedDevice.SystemDevice.ID))
                    {
                        return CreateRdmController(managedDevice);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// This method gets a rdm controller with the provided displayName.
        /// </summary>
        /// <param name="displayName">The display name of the controller.</param>
        /// <returns>The controller if found; null otherwise.</returns>
        public IRdmController GetControllerByDisplayName(string displayName)
        {
            if (displayName == null)
            { throw new ArgumentNullException("displayName"); }

            // The name comparison is exact, ordinal and case-sensitive, and the first matching
            // device wins.
            foreach (var device in _devicesManager.GetInterfaces())
            {
                if (device?.SystemDevice != null
                    && displayName.Equals(device.SystemDevice.Name))
                {
                    return CreateRdmController(device);
                }
            }
            return null; 
        }

        /// <summary>
        /// This method gets a rdm controller with the provided ip address.
        /// </summary>
        /// <param name="ipAddress"> The ip address of the controller as string.</param>
        /// <returns>The controller if found; null otherwise.</returns>
        public IRdmController GetControllerByIp(string ipAddress)
        {
            IPAddress ipAddressConverted;
            // IPAddress.TryParse also returns false for null, so a null address gives a
            // FormatException, not an ArgumentNullException.
            if (!IPAddress.TryParse(ipAddress, out ipAddressConverted)) {
                throw new System.FormatException("It is not possible to convert \"" + ipAddress + "\" to an valid IpAddress. Expected format: 000.000.000.000");
            }
            return GetControllerByIp(ipAddressConverted);
        }

        /// <summary>
        /// This method gets a rdm controller with the provided ip address.
        /// </summary>
        /// <param name="ipAddress"> The ip address of the controller.</param>
        /// <returns>The controller if found; null otherwise.</returns>
        public IRdmController GetControllerByIp(IPAddress ipAddress)
        {
            foreach (var managedDevice in _devicesManager.GetInterfaces())
            {
                // Devices without a live configuration cannot report an address and are skipped.
                var deviceConfig = (managedDevice)?.LiveDevice?.DeviceConfiguration;
                if (deviceConfig != null)
                {
                    // GetIp returns null for unsupported configuration types. Equals(null) is
                    // false, so those devices never match.
                    IPAddress controllerIp = GetIp(deviceConfig);
                    if (ipAddress.Equals(controllerIp))
                    {
                        return CreateRdmController(managedDevice);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// This method gets an rdm port with the provided guid and index.
        /// </summary>
        /// <param name="controllerId">The guid of the controller.</param>
        /// <param name="portIndex"> The index of the port.</param>
        /// <returns>The port if found; null otherwise.</returns>
        public IRdmPort GetPortById(Guid controllerId, byte portIndex)
        {
            return _rdmRuntimeModelAccessor.GetPortById(controllerId, portIndex);
        }

        /// <summary>
        /// This method gets a rdm port with the provided ControllerInfo and index.
        /// </summary>
        /// <param name="controllerInfo"> The controller info.</param>
        /// <param name="portIndex"> The index of the port.</param>
        /// <returns>The port if found; null otherwise.</returns>
        public IRdmPort GetPortByControllerInfo(IControllerInfo controllerInfo, byte portIndex)
        {
            return _rdmRuntimeModelAccessor.GetPortById(controllerInfo.Id, portIndex);
        }

        /// <summary>
        /// This method gets an rdm port with the provided ip address and index.
        /// </summary>
        /// <param name="ip">The ip address of the controller.</param>
        /// <param name="portIndex">The index of the port.</param>
        /// <returns>The port if found; null otherwise.</returns>
        public IRdmPort GetPortByIp(string ip, byte portIndex)
        {
            var controller = GetControllerByIp(ip);
            if (controller == null) return null;
            return _rdmRuntimeModelAccessor.GetPortById(controller.Id, portIndex);
        }

        /// <summary>
        /// This method gets an rdm port with the provided displayname and index.
        /// </summary>
        /// <param name="controllerName">The displayName of the controller.</param>
        /// <param name="portIndex">The index of the port.</param>
        /// <returns>The port if found; null otherwise.</returns>
        public IRdmPort GetPortByDisplayName(string controllerName, byte portIndex)
        {
            var controller = GetControllerByDisplayName(controllerName);
            if (controller == null) return null;
            return _rdmRuntimeModelAccessor.GetPortById(controller.Id, portIndex);
        }

        /// <summary>
        /// This method gets all ports with the provided universeId.
        /// </summary>
        /// <param name="universeId">The id of the universe.</param>
        /// <returns>An array of all ports with the same universe.</returns>
        public IRdmPort[] GetPortsByUniverseId(Guid universeId)
        {
            var result = new List<IRdmPort>();

            // Only the master role of the universe is searched. An unknown universe id gives an
            // empty array.
            var bus = _systemModel.GetBus(universeId)?.GetRole(DmxBus.MasterRole);
            if (bus != null)
            {
                foreach (var busInterface in bus.Devices)
                {
                    var controller = CreateRdmController((IManagedInterface)_devicesManager.GetManagedDevice(busInterface.Device));
                    // Only DMX master outputs with the RDM-enabled attribute become ports.
                    if (busInterface.Descriptor.Type == DmxMasterBusInterface.Type &&
                        busInterface.GetAttribute(DmxMasterBusInterface.AttributeIsRdmEnabled) != null)
                    {
                        // The port index is the interface's position in the device's DMX output
                        // list, cast to byte.
                        result.Add(new RdmPort(_rdmAccessor, controller, _rdmRuntimeModelAccessor,
                            (byte)busInterface.Device.FindDmxOutputs().IndexOf(busInterface)));
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// This method gets all ports with the provided universe name.
        /// </summary>
        /// <param name="universeName"> The display name of the universe eg. "DMX Universe 1".</param>
        /// <returns>An array of all ports with the same universe.</returns>
        public IRdmPort[] GetPortsByUniverseName(string universeName)
        {
            var result = new List<IRdmPort>();

            // Every bus with that name contributes, so universes that share a name return all of
            // their ports together. The comparison is exact and case-sensitive.
            foreach (var bus in _systemModel.Busses)
            {
                if (bus.Name.Equals(universeName))
                {
                    var busRole = bus.GetRole(DmxBus.MasterRole);
                    if (busRole != null)
                    {
                        foreach (var busInterface in busRole.Devices)
                        {
                            // The controller is found through the device's live device, not
                            // through the cast used in GetPortsByUniverseId.
                            var controller = CreateRdmController(
                                _devicesManager.GetManagedInterface(
                                    _devicesManager.GetManagedDevice(busInterface.Device).LiveDevice));
                            if (busInterface.Descriptor.Type == DmxMasterBusInterface.Type &&
                                busInterface.GetAttribute(DmxMasterBusInterface.AttributeIsRdmEnabled) != null)
                            {
                                result.Add(new RdmPort(_rdmAccessor, controller, _rdmRuntimeModelAccessor,
                                    (byte)busInterface.Device.FindDmxOutputs().IndexOf(busInterface)));
                            }
                        }
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// This method creates an rdmDeviceId with the provided uid.
        /// </summary>
        /// <param name="manufacturerId"> The ManufacturerId of the rdmDeviceId.</param>
        /// <param name="deviceId">The DeviceId of the rdmDeviceId.</param>
        /// <param name="subDeviceId">The index of the subdevice.</param>
        /// <returns>A new instance of an IRdmDeviceId.</returns>
        public IRdmDeviceId BuildDeviceId(ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            return new RdmDeviceId()
            {
                ManufacturerId = manufacturerId,
                DeviceId = deviceId,
                SubDeviceIndex = subDeviceId,
            };
        }

        /// <summary>
        /// This method builds a new Rdm command.
        /// </summary>
        /// <param name="pid">The RDM parameter ID (PID).</param>
        /// <param name="isGetCommand">Is this a get (true) or set (false) command.</param>
        /// <param name="payload">The data of the command.</param>
        /// <returns> A new instance of a the IRdmCommand.</returns>
        public IRdmCommand BuildCommand(ushort pid, bool isGetCommand, byte[] payload)
        {
            // The PID is stored byte-swapped. Example: 0x00F0 is stored as 0xF000. The send
            // methods swap it back to test the manufacturer range.
            return new RdmCommand()
            {
                Pid = RdmEndian.SwapUInt16(pid),
                IsGetCommand = isGetCommand,
                Payload = payload,
            };
        }

        /// <summary>
        /// This method builds a new Rdm command.
        /// </summary>
        /// <param name="pid">The RDM parameter ID (PID).</param>
        /// <param name="isGetCommand">Is this a get (true) or set (false) command.</param>
        /// <param name="payload">The data of the command.</param>
        /// <returns> A new instance of a the IRdmCommand.</returns>
        public IRdmCommand BuildCommand(RdmPid pid, bool isGetCommand, byte[] payload)
        {
            // The enum is cast to ushort and then swapped, so it is stored the same way as the
            // numeric overload.
            return new RdmCommand()
            {
                Pid = RdmEndian.SwapUInt16((ushort)pid),
                IsGetCommand = isGetCommand,
                Payload = payload,
            };
        }

        /// <summary>
        /// This method gets the ipAddress of the deviceConfiguration.
        /// </summary>
        /// <param name="deviceConfig">The configuration of the device.</param>
        /// <returns>The ipAddress if found; otherwise null.</returns>
        private static IPAddress GetIp(Torverex.Contracts.Internal.Devices.IDeviceConfiguration deviceConfig)
        {
            // Each supported configuration type keeps its address under its own property. All
            // other types give null.
            if (deviceConfig == null)
            {
                return null;
            }
            else if (deviceConfig is ENet1DeviceConfiguration)
            {
                return deviceConfig.GetPropertyValue(ENet1DeviceConfiguration.IpAddressProperty);
            }
            else if (deviceConfig is ENet2DeviceConfigurationLegacy)
            {
                return deviceConfig.GetPropertyValue(ENet2DeviceConfigurationLegacy.IpAddressProperty);
            }
            else if (deviceConfig is ENet2DeviceConfigurationSympl)
            {
                return deviceConfig.GetPropertyValue(ENet2DeviceConfigurationSympl.IpAddressProperty);
            }
            else
            {
                // This configuration type exposes a reachable address rather than an IP address
                // property.
                if (deviceConfig is SymplTraceControllerDeviceConfiguration)
                {
                    return deviceConfig.GetPropertyValue(SymplTraceControllerDeviceConfiguration.ReachableAddressProperty);
                }
            }
            return null;
        }

        /// <summary>
        /// True as soon as one DMX master interface carries the RDM-enabled attribute. A device
        /// without bus interfaces is false.
        /// </summary>
        private static bool IsRdmController(ISystemDevice device)
        {
            foreach (var busInterface in device.BusInterfaces)
            {
                if (busInterface.Descriptor.Type == DmxMasterBusInterface.Type &&
                    busInterface.GetAttribute(DmxMasterBusInterface.AttributeIsRdmEnabled) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Port indices count DMX master outputs only, numbered 0, 1, 2 and so on without gaps.
        /// </summary>
        private IRdmController CreateRdmController(IManagedInterface device)
        {
            var portIndices = new List<Byte>();
            var index = 0;
            foreach (var busInterface in device.SystemDevice.FindDmxOutputs())
            {
                // Example: outputs [master, other, master] give indices [0, 1].
                if (busInterface.Descriptor.Type == DmxMasterBusInterface.Type)
                {
                    portIndices.Add((byte)index);
                    index++;
                }
            }

            // The display name is used when it is set. Otherwise the live name is used.
            return
                new RdmController(
                    device.DisplayName ?? device.LiveName,
                    device.SystemDeviceID,
                    _rdmAccessor,
                    _rdmRuntimeModelAccessor,
                    portIndices);
        }
    }
}
