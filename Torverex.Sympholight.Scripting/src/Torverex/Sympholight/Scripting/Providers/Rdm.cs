/*
 * Gives scripts access to RDM: listing controllers and root devices, finding controllers and ports
 * by id, IP, display name or universe, sending commands to one device or as a broadcast, and
 * building device ids and commands. The class holds no state. Members that reach the RDM service
 * read ScriptServiceLocator.Rdm at call time, and each member checks its own license. Results are
 * wrapped in script-facing types such as RdmController, RdmPort or RdmRootDevice. Single lookups
 * throw a specific not-found exception instead of returning null, while the multi-result lookups
 * return arrays sized from the service's result.
 */
using System;
using System.Net;
using System.Reflection;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Rdm;
using Torverex.Sympholight.Scripting.Api;
using Torverex.Sympholight.Scripting.Management;
using License.Attributes;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Providers
{
    [ScriptLicense(LicenseOptions.LicensedRdm)]
    internal sealed class Rdm : IRdm
    {
        public IRdmController[] Controllers
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
                // Read on every get, so each access reflects the current controller set.
                var controllers = ScriptServiceLocator.Rdm.Controllers;

                // The array is sized from Length before iterating. If the collection grew during
                // enumeration, the index would run past the end.
                var wrapped = new IRdmController[controllers.Length];
                var i = 0;
                foreach (var controller in controllers)
                {
                    // A new wrapper is made each time, so two reads of Controllers give distinct
                    // objects for the same underlying controller.
                    wrapped[i] = new RdmController(controller);
                    ++i;
                }

                return wrapped;
            }
        }

        public IRdmRootDevice[] RootDevices
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
                var rootDevices = ScriptServiceLocator.Rdm.RootDevices;
                // Uses the same wrap-by-index pattern as Controllers; an empty device list gives
                // an empty array.
                var wrapped =new IRdmRootDevice[rootDevices.Length];
                var i = 0;
                foreach (var rdmRootDevice in rootDevices)
                {
                    wrapped[i] = new RdmRootDevice(rdmRootDevice);
                    i++;
                }
                return wrapped;
            }
        }

        public void SendBroadcast(IRdmCommand command)
        {
            // Arguments are validated before the license check, so a null command raises
            // ArgumentNullException before any license call is made.
            if (command == null) throw new ArgumentNullException(nameof(command));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            // The script command is rebuilt from its Pid, IsGetCommand and Payload by
            // RdmCommandBuilder; the command object itself is not what gets sent.
            ScriptServiceLocator.Rdm.SendBroadcast(ScriptServiceLocator.RdmCommandBuilder.BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
        }

        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            // Builds the command the same way as the plain broadcast, with manufacturerId passed
            // on to the service's broadcast overload.
            ScriptServiceLocator.Rdm.SendBroadcast(ScriptServiceLocator.RdmCommandBuilder.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId);
        }

        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            ScriptServiceLocator.Rdm.Send(
                ScriptServiceLocator.RdmCommandBuilder.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId,
                deviceId);
        }

        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            ScriptServiceLocator.Rdm.Send(
                ScriptServiceLocator.RdmCommandBuilder.BuildCommand(command.Pid, command.IsGetCommand, command.Payload),
                manufacturerId, deviceId, subDeviceId);
        }

        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (rdmDeviceId == null) throw new ArgumentNullException(nameof(rdmDeviceId));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            // Unlike the other send methods, this one hands the command to the service as given,
            // without passing it through RdmCommandBuilder.
            ScriptServiceLocator.Rdm.Send(command, rdmDeviceId);
        }

        public IRdmController GetControllerByControllerInfo(IControllerInfo controllerInfo)
        {
            if (controllerInfo == null) throw new ArgumentNullException(nameof(controllerInfo));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            // Only the controller info's Id is used, so this is the same lookup as
            // GetControllerById.
            var controller = ScriptServiceLocator.Rdm.GetControllerById(controllerInfo.Id);
            if (controller != null)
                return new RdmController(controller);

            throw new RdmControllerNotFoundException("Could not find a RDM controller for the specified controller info object.");
        }

        public IRdmController GetControllerByIp(string ipAddress)
        {
            // A null or empty string throws ArgumentException whose message is the parameter name.
            // The string is passed to the service as is.
            if (string.IsNullOrEmpty(ipAddress)) throw new ArgumentException(nameof(ipAddress));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            var controller = ScriptServiceLocator.Rdm.GetControllerByIp(ipAddress);
            if (controller != null)
                return new RdmController(controller);

            throw new RdmControllerNotFoundException("Could not find a RDM controller for the specified IP address.");
        }

        public IRdmController GetControllerByIp(IPAddress ipAddress)
        {
            if (ipAddress == null) throw new ArgumentNullException(nameof(ipAddress));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            var controller = ScriptServiceLocator.Rdm.GetControllerByIp(ipAddress);
            if (controller != null)
                return new RdmController(controller);

            throw new RdmControllerNotFoundException("Could not find a RDM controller for the specified IP address.");
        }

        public IRdmController GetControllerByDisplayName(string displayName)
        {
            // Only null is rejected; an empty display name still reaches the service.
            if (displayName == null) throw new ArgumentNullException(nameof(displayName));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            var controller = ScriptServiceLocator.Rdm.GetControllerByDisplayName(displayName);
            if (controller != null)
                return new RdmController(controller);

            throw new RdmControllerNotFoundException("Could not find a RDM controller for the specified display name.");
        }

        public IRdmController GetControllerById(Guid controllerId)
        {
            if (controllerId == Guid.Empty) throw new ArgumentException(nameof(controllerId));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            var controller = ScriptServiceLocator.Rdm.GetControllerById(controllerId);
            if (controller != null)
                return new RdmController(controller);

            throw new RdmControllerNotFoundException("Could not find a RDM controller for the specified id.");
        }

        public IRdmPort GetPortById(Guid controllerId, byte portIndex)
        {
            if (controllerId == Guid.Empty) throw new ArgumentException(nameof(controllerId));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            // portIndex is not range-checked here, so any byte value goes to the service. A null
            // result becomes RdmPortNotFoundException.
            var port = ScriptServiceLocator.Rdm.GetPortById(controllerId, portIndex);
            if (port != null)
                return new RdmPort(port);
            throw new RdmPortNotFoundException("Could not find a RDM port for the specified controller id and port index.");
        }

        public IRdmPort GetPortByControllerInfo(IControllerInfo controllerInfo, byte portIndex)
        {
            if (controllerInfo == null) throw new ArgumentNullException(nameof(controllerInfo));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            // Reduces the controller info to its Id and uses the same port lookup as GetPortById.
            var port = ScriptServiceLocator.Rdm.GetPortById(controllerInfo.Id, portIndex);
            if (port != null)
                return new RdmPort(port);
            throw new RdmPortNotFoundException("Could not find a RDM port for the specified controller info and port index.");
        }

        public IRdmPort GetPortByIp(string ip, byte portIndex)
        {
            // Only null is rejected here, whereas GetControllerByIp(string) also rejects an empty
            // string.
            if (ip == null) throw new ArgumentNullException(nameof(ip));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            var port = ScriptServiceLocator.Rdm.GetPortByIp(ip, portIndex);
            if (port != null)
                return new RdmPort(port);
            throw new RdmPortNotFoundException("Could not find a RDM port for the specified controller IP and port index.");
        }

        public IRdmPort GetPortByDisplayName(string controllerName, byte portIndex)
        {
            // An empty name also raises ArgumentNullException rather than ArgumentException, as in
            // GetPortsByUniverseName.
            if (string.IsNullOrEmpty(controllerName)) throw new ArgumentNullException(nameof(controllerName));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            var port = ScriptServiceLocator.Rdm.GetPortByDisplayName(controllerName, portIndex);
            if (port != null)
                return new RdmPort(port);
            throw new RdmPortNotFoundException("Could not find a RDM port for the specified controller name and port index.");
        }

        public IRdmPort[] GetPortsByUniverseName(string universeName)
        {
            if (string.IsNullOrEmpty(universeName)) throw new ArgumentNullException(nameof(universeName));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            // No match is not an error here. The result is wrapped element by element, so an empty
            // service result gives an empty array.
            var port = ScriptServiceLocator.Rdm.GetPortsByUniverseName(universeName);
            var wrapped = new IRdmPort[port.Length];
            var i = 0;
            foreach (var rdmPort in port)
            {
                wrapped[i] = new RdmPort(rdmPort);
                i++;
            }
            return wrapped;
        }

        public IRdmDeviceId BuildDeviceId(ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            // No range checks are made; subDeviceId is stored as SubDeviceIndex.
            return new RdmDeviceId{ ManufacturerId = manufacturerId, DeviceId = deviceId, SubDeviceIndex = subDeviceId };
        }

        public IRdmPort[] GetPortsByUniverseId(Guid universeId)
        {
            // Guid.Empty is rejected. Any other id goes to the service, and its result is wrapped
            // the same way as in the name lookup.
            if (Guid.Empty == universeId) throw new ArgumentException(nameof(universeId));
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            var ports = ScriptServiceLocator.Rdm.GetPortsByUniverseId(universeId);
            var wrapped = new IRdmPort[ports.Length];
            var i = 0;
            foreach (var rdmPort in ports)
            {
                wrapped[i] = new RdmPort(rdmPort);
                i++;
            }
            return wrapped;
        }

        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());
            // There are no argument checks. Any manufacturer and device id is looked up, and only
            // a null result throws.
            var rootDevice = ScriptServiceLocator.Rdm.GetRootDeviceByUid(manufacturerId,deviceId);
            if (rootDevice != null)
                return new RdmRootDevice(rootDevice);

            throw new RdmRootDeviceNotFoundException("Could not find any RDM root-device for the specified manufacturer- and device-id.");
        }

        public IRdmCommand BuildCommand(ushort pid, bool isGetCommand, byte[] payload)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            // The pid is kept as given, with no byte swap, unlike the RdmPid overload.
            return new RdmCommand(pid, isGetCommand, payload);
        }

        public IRdmCommand BuildCommand(RdmPid pid, bool isGetCommand, byte[] payload)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            // The enum's two bytes are swapped: GetBytes returns them in machine order, Reverse
            // flips them, and ToUInt16 reads them back in machine order. On a little-endian
            // machine, 0x1234 gives bytes 34 12, which reverse to 12 34 and read back as 0x3412.
            // The same numeric pid passed to the two overloads therefore yields different pids in
            // the command.
            var bytes = BitConverter.GetBytes((ushort)pid);
            Array.Reverse(bytes);
            return new RdmCommand(BitConverter.ToUInt16(bytes, 0), isGetCommand, payload);
        }
    }
}
