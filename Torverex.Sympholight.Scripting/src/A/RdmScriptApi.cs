using System;
using System.Net;
using License.Attributes;
using License;
using Autofac;
using System.Reflection;
using Torverex.Contracts.Rdm;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Exceptions;
using System.Security.Cryptography;

namespace A
{
    /// <summary>
    /// Script API of the IRdm type.
    /// </summary>
    [ScriptLicense(LicenseOptions.RdmApi)]
    internal sealed class RdmScriptApi : IRdm, IRdmRootDeviceProvider, IRdmCommandSender, IRdmCommandBuilder
    {
        /// <summary>
        /// Gets the available Rdm controllers.
        /// </summary>
        public IRdmController[] Controllers
        {
            get
            {
                // The licence check runs before any controller is read, so an unlicensed call
                // fails without touching the controllers.
                JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                var controllers = JTE.H.Controllers;
                // Each entry is wrapped so that scripts receive HME instances rather than the
                // underlying objects. The result keeps the same length and order.
                var result = new IRdmController[controllers.Length];
                int index = 0;
                foreach (var controller in controllers)
                {
                    result[index] = new HME(controller);
                    index++;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the root devices associated to the controller.
        /// </summary>
        public IRdmRootDevice[] RootDevices
        {
            get
            {
                JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                var rootDevices = JTE.H.RootDevices;
                var rootDeviceWrappers = new IRdmRootDevice[rootDevices.Length];
                int index = 0;
                foreach (var rootDevice in rootDevices)
                {
                    // Root devices are wrapped in VQE in the same way that controllers are wrapped
                    // in HME.
                    rootDeviceWrappers[index] = new VQE(rootDevice);
                    index++;
                }

                return rootDeviceWrappers;
            }
        }

        /// <summary>
        /// Sends broadcast Rdm Command through all the controllers.
        /// </summary>
        /// <param name="command">Command to send.</param>
        public void SendBroadcast(IRdmCommand command)
        {
            // Argument validation runs before the licence check, so a null command throws
            // ArgumentNullException even when the call is unlicensed.
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var commandSender = (IRdmCommandSender)JTE.H;
            // The script's command is rebuilt from its Pid, IsGetCommand and Payload through
            // JTE.H.BuildCommand, so any other state it carries is not passed on.
            commandSender.SendBroadcast(JTE.H.BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
        }

        /// <summary>
        /// Sends broadcast Rdm Command through all devices of the controller according to manufacturer id.
        /// </summary>
        /// <param name="command">Command to send.</param>
        /// <param name="manufacturerId">Manufacturer id of devices.</param>
        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var commandSender = (IRdmCommandSender)JTE.H;
            commandSender.SendBroadcast(JTE.H.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId);
        }

        /// <summary>
        /// Sends Rdm Command to device.
        /// </summary>
        /// <param name="command">Command to send.</param>
        /// <param name="manufacturerId">Manufacturer id of devices.</param>
        /// <param name="deviceId">Device id.</param>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var commandSender = (IRdmCommandSender)JTE.H;
            // Addresses the device by manufacturer and device id only. The overload below also
            // passes a sub-device.
            commandSender.Send(JTE.H.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId);
        }

        /// <summary>
        /// Sends Rdm Command to device.
        /// </summary>
        /// <param name="command">Command to send.</param>
        /// <param name="manufacturerId">Manufacturer id of devices.</param>
        /// <param name="deviceId">Device id.</param>
        /// <param name="subDeviceId">Sub-device id.</param>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var commandSender = (IRdmCommandSender)JTE.H;
            commandSender.Send(JTE.H.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId, subDeviceId);
        }

        /// <summary>
        /// Sends Rdm Command to device.
        /// </summary>
        /// <param name="command">Command to send.</param>
        /// <param name="rdmDeviceId">Rdm device id.</param>
        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (rdmDeviceId == null)
            {
                throw new ArgumentNullException(nameof(rdmDeviceId));
            }

            // This overload passes the script's command object through as it is, without
            // rebuilding it.
            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)JTE.H).Send(command, rdmDeviceId);
        }

        /// <summary>
        /// Gets manager associated to controller info.
        /// </summary>
        /// <param name="controllerInfo">Controller info associated to manager to find.</param>
        /// <returns>Controller associated to controller info.</returns>
        public IRdmController GetControllerByControllerInfo(IControllerInfo controllerInfo)
        {
            if (controllerInfo == null)
            {
                throw new ArgumentNullException(nameof(controllerInfo));
            }

            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // Only the Id of the controller info is used for the lookup.
            var controller = JTE.H.GetControllerById(controllerInfo.Id);
            if (controller != null)
            {
                return new HME(controller);
            }

            // A missing controller raises RdmControllerNotFoundException instead of returning
            // null. All the Get methods here follow this rule.
            throw new RdmControllerNotFoundException("Controller not found by controller info.");
        }

        /// <summary>
        /// Gets manager associated to ip address.
        /// </summary>
        /// <param name="ipAddress">Ip address associated to manager to find.</param>
        /// <returns>Controller associated to ip address.</returns>
        public IRdmController GetControllerByIp(string ipAddress)
        {
            // An empty string is rejected here as well as null. The IPAddress overload checks for
            // null only.
            if (string.IsNullOrEmpty(ipAddress))
            {
                throw new ArgumentException("Ip address cannot be null or empty.");
            }

            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var controller = JTE.H.GetControllerByIp(ipAddress);
            if (controller != null)
            {
                return new HME(controller);
            }

            throw new RdmControllerNotFoundException("Controller not found by ip address.");
        }

        /// <summary>
        /// Gets manager associated to ip address.
        /// </summary>
        /// <param name="ipAddress">Ip address associated to manager to find.</param>
        /// <returns>Controller associated to ip address.</returns>
        public IRdmController GetControllerByIp(IPAddress ipAddress)
        {
            if (ipAddress == null)
            {
                throw new ArgumentNullException(nameof(ipAddress));
            }

            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var controller = JTE.H.GetControllerByIp(ipAddress);
            if (controller != null)
            {
                return new HME(controller);
            }

            throw new RdmControllerNotFoundException("Controller not found by ip address.");
        }

        /// <summary>
        /// Gets manager associated to display name.
        /// </summary>
        /// <param name="displayName">Controller display name to find.</param>
        /// <returns>Controller associated to display name.</returns>
        public IRdmController GetControllerByDisplayName(string displayName)
        {
            if (displayName == null)
            {
                throw new ArgumentNullException(nameof(displayName));
            }

            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var controller = JTE.H.GetControllerByDisplayName(displayName);
            if (controller != null)
            {
                return new HME(controller);
            }

            throw new RdmControllerNotFoundException("Controller not found by display name.");
        }

        /// <summary>
        /// Gets the controller given an id.
        /// </summary>
        /// <param name="controllerId">The DMX controller id to find.</param>
        /// <returns>Controller associated to id</returns>
        public IRdmController GetControllerById(Guid controllerId)
        {
            // Guid.Empty is rejected as an argument error before any lookup.
            if (controllerId == Guid.Empty)
            {
                throw new ArgumentException(nameof(controllerId));
            }

            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var controller = JTE.H.GetControllerById(controllerId);
            if (controller != null)
            {
                return new HME(controller);
            }

            throw new RdmControllerNotFoundException("Controller not found by id.");
        }

        /// <summary>
        /// Gets port associated to controller info.
        /// </summary>
        /// <param name="controllerId">Controller id.</param>
        /// <param name="portIndex">Port index associated to port to find.</param>
        /// <returns>Port associated to controller.</returns>
        public IRdmPort GetPortById(Guid controllerId, uint portIndex)
        {
            if (controllerId == Guid.Empty)
            {
                throw new ArgumentException(nameof(controllerId));
            }

            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // The port index is passed through without a range check. A missing port raises
            // RdmPortNotFoundException.
            var port = JTE.H.GetPortById(controllerId, portIndex);
            if (port != null)
            {
                return new OQE(port);
            }

            throw new RdmPortNotFoundException("Port not found by controller id.");
        }

        /// <summary>
        /// Gets port associated to controller info.
        /// </summary>
        /// <param name="controllerInfo">Controller info associated to ports collection to find.</param>
        /// <param name="portIndex">Port index associated to port to find.</param>
        /// <returns>Port associated to controller.</returns>
        public IRdmPort GetPortByControllerInfo(IControllerInfo controllerInfo, uint portIndex)
        {
            if (controllerInfo == null)
            {
                throw new ArgumentNullException(nameof(controllerInfo));
            }

            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var port = JTE.H.GetPortById(controllerInfo.Id, portIndex);
            if (port != null)
            {
                return new OQE(port);
            }

            throw new RdmPortNotFoundException("Port not found by controller info.");
        }

        /// <summary>
        /// Gets port associated to ip address.
        /// </summary>
        /// <param name="ip">Ip address associated to ports collection to find.</param>
        /// <param name="portIndex">Port index associated to port to find.</param>
        /// <returns>Port associated to ip address.</returns>
        public IRdmPort GetPortByIp(string ip, uint portIndex)
        {
            // Only null is rejected here. An empty string still reaches the lookup, unlike
            // GetPortByDisplayName.
            if (ip == null)
            {
                throw new ArgumentNullException(nameof(ip));
            }

            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var port = JTE.H.GetPortByIp(ip, portIndex);
            if (port != null)
            {
                return new OQE(port);
            }

            throw new RdmPortNotFoundException("Port not found by ip.");
        }

        /// <summary>
        /// Gets port associated to controller name.
        /// </summary>
        /// <param name="controllerName">Controller name associated to ports collection to find.</param>
        /// <param name="portIndex">Port index associated to port to find.</param>
        /// <returns>Port associated to controller name.</returns>
        public IRdmPort GetPortByDisplayName(string controllerName, uint portIndex)
        {
            if (string.IsNullOrEmpty(controllerName))
            {
                throw new ArgumentNullException(nameof(controllerName));
            }

            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var port = JTE.H.GetPortByDisplayName(controllerName, portIndex);
            if (port != null)
            {
                return new OQE(port);
            }

            throw new RdmPortNotFoundException("Port not found by controller name.");
        }

        /// <summary>
        /// Gets port associated to universe or projection.
        /// </summary>
        /// <param name="universeName">Universe name associated to ports collection to find.</param>
        /// <returns>Port associated to controller name.</returns>
        public IRdmPort[] GetPortsByUniverseName(string universeName)
        {
            // An empty or unmatched universe name that reaches the lookup gives an array of the
            // same length as the lookup's result, possibly empty, rather than an exception.
            if (string.IsNullOrEmpty(universeName))
            {
                throw new ArgumentNullException(nameof(universeName));
            }

            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var ports = JTE.H.GetPortsByUniverseName(universeName);
            var result = new IRdmPort[ports.Length];
            int i = 0;
            foreach (var port in ports)
            {
                result[i] = new OQE(port);
                i++;
            }

            return result;
        }

        /// <summary>
        /// Builds a rdm device id object.
        /// </summary>
        /// <param name="manufacturerId">Manufacturer id.</param>
        /// <param name="deviceId">Device id.</param>
        /// <param name="subDeviceId">Sub-device id.</param>
        /// <returns>New rdm device id object.</returns>
        public IRdmDeviceId BuildDeviceId(ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // No licence check or range check covers the ids beyond the one above. Any ushort or
            // uint combination is accepted.
            return new RQE()
            {
                ManufacturerId = manufacturerId,
                DeviceId = deviceId,
                SubDeviceIndex = subDeviceId
            };
        }

        /// <summary>
        /// Gets the ports associated to universe id.
        /// </summary>
        /// <param name="universeId">Universe id.</param>
        /// <returns>The array of ports.</returns>
        public IRdmPort[] GetPortsByUniverseId(Guid universeId)
        {
            if (Guid.Empty == universeId)
            {
                throw new ArgumentException(nameof(universeId));
            }

            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var ports = JTE.H.GetPortsByUniverseId(universeId);
            var result = new IRdmPort[ports.Length];
            int i = 0;
            foreach (var port in ports)
            {
                result[i] = new OQE(port);
                i++;
            }

            return result;
        }

        /// <summary>
        /// Gets root device by manufacturer id and device id.
        /// </summary>
        /// <param name="manufacturerId">Manufacturer id.</param>
        /// <param name="deviceId">Device id.</param>
        /// <returns>Root device by given id.</returns>
        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var rootDevice = ((IRdmRootDeviceProvider)JTE.H).GetRootDeviceByUid(manufacturerId, deviceId);
            if (rootDevice != null)
            {
                return new VQE(rootDevice);
            }

            throw new RdmRootDeviceNotFoundException("Root device not found by uid.");
        }

        /// <summary>
        /// Builds an Rdm commmand object.
        /// </summary>
        /// <param name="pid">Command pid.</param>
        /// <param name="isGetCommand">Get or Set command.</param>
        /// <param name="payload">Command payload.</param>
        /// <returns>Rdm command object.</returns>
        public IRdmCommand BuildCommand(ushort pid, bool isGetCommand, byte[] payload)
        {
            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return new JQE(pid, isGetCommand, payload);
        }

        /// <summary>
        /// Builds an Rdm commmand object.
        /// </summary>
        /// <param name="pid">Command pid.</param>
        /// <param name="isGetCommand">Get or Set command.</param>
        /// <param name="payload">Command payload.</param>
        /// <returns>Rdm command object.</returns>
        public IRdmCommand BuildCommand(RdmPid pid, bool isGetCommand, byte[] payload)
        {
            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // Swaps the two bytes of the enum value. For example, 0x1234 becomes 0x3412. The
            // ushort overload passes its pid unchanged.
            var pidBytes = BitConverter.GetBytes((ushort)pid);
            Array.Reverse(pidBytes);
            ushort actualPid = BitConverter.ToUInt16(pidBytes, 0);
            return new JQE(actualPid, isGetCommand, payload);
        }
    }
}
