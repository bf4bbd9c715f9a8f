using System;
using System.Reflection;
using Torverex.Contracts;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Rdm;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Api
{
    /// <summary>
    /// The torverex.rdm Scripting API. Controlling RDM devices and manage RDM controllers.
    /// </summary>
    /// <seealso cref="Torverex.Contracts.Rdm.IRdm" />
    /// <example>
    /// <para>This example shows how to get a list of the detected RDM controllers and to turn on the first RDM root device on each controller.</para>
    /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm" language="csharp" />
    /// </example>
    [WORKS_WITH_MINIMUM_LICENSE_TYPE(LicenseOptions.Minimal)]
    sealed class Rdm : IRdm
    {
        #region Properties

        /// <summary>
        /// Gets a list of all detected RDM controllers.
        /// </summary>
        /// <value>
        /// List of all detected RDM controllers.
        /// </value>
        public IRdmController[] Controllers
        {
            // Each read builds new wrapper objects, so two reads never return the same wrapper
            // instances. An empty controller list gives an empty array, not null.
            get
            {
                // The license is checked on every read, so a license that ends while a script runs
                // takes effect on the next access.
                Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

                var controllers = Hub.Instance.Controllers;
                var wrappedControllers = new IRdmController[controllers.Length];

                // Keeps the wrapper array in the same order as the hub's array.
                int i = 0;
                foreach (var controller in controllers)
                {
                    wrappedControllers[i] = new RdmController(controller);
                    ++i;
                }

                return wrappedControllers;
            }
        }


        /// <summary>
        /// Gets a list of all RDM root devices.
        /// </summary>
        /// <value>
        /// List of all RDM root devices.
        /// </value>
        public IRdmRootDevice[] RootDevices
        {
            // Same as Controllers: a new wrapper per root device on every read, and an empty array
            // when no devices are known.
            get
            {
                Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

                var rootDevices = Hub.Instance.RootDevices;
                var wrappedRootDevices = new IRdmRootDevice[rootDevices.Length];

                int i = 0;
                foreach (var rootDevice in rootDevices)
                {
                    wrappedRootDevices[i] = new RdmRootDevice(rootDevice);
                    ++i;
                }

                return wrappedRootDevices;
            }
        }

        #endregion Properties

        #region IRdmCommandSender

        /// <summary>
        /// Sends a broadcast command.
        /// </summary>
        /// <param name="command">The RDM command.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="command" /> ist null.</exception>
        /// <exception cref="ScriptLicenseEndedException">There is no license or trial period to communicate with the RDM device.</exception>
        /// <example>
        /// <para>This example shows how to turn on the default identify visibility within an RDM broadcast.</para>
        /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm_SendBroadcast" language="csharp" />
        /// </example>
        public void SendBroadcast(IRdmCommand command)
        {
            // Arguments are validated before the license check, so a null command raises
            // ArgumentNullException even when no license is present.
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // The script's command is rebuilt through the hub from its pid, get flag and payload,
            // so only those three values reach the sender.
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)Hub.Instance).SendBroadcast(Hub.Instance.BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
        }


        /// <summary>
        /// Sends the broadcast for e specific manufacturer.
        /// </summary>
        /// <param name="command">The RDM command.</param>
        /// <param name="manufacturerId">The manufacturer identifier.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="command" /> ist null.</exception>
        /// <exception cref="ScriptLicenseEndedException">There is no license or trial period to communicate with the RDM device.</exception>
        /// <example>
        /// <para>This example shows how to send a command to RDM root devices from a specific manufacturer.</para>
        /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm_SendBroadcast_ManufacturerId" language="csharp" />
        /// </example>
        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            // A null command is rejected before the license check, as in the plain broadcast.
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // The rebuilt command goes only to devices whose manufacturer id matches
            // manufacturerId.
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)Hub.Instance).SendBroadcast(Hub.Instance.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId);
        }

        /// <summary>
        /// Sends a RDM command to the specified root device.
        /// </summary>
        /// <param name="command">The RDM command.</param>
        /// <param name="manufacturerId">The manufacturer identifier.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="command" /> ist null.</exception>
        /// <exception cref="ScriptLicenseEndedException">There is no license or trial period to communicate with the RDM device.</exception>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            // The command is validated before the license check.
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // Addresses the root device by manufacturerId and deviceId, with the command rebuilt
            // from pid, get flag and payload.
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)Hub.Instance).Send(Hub.Instance.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId);
        }

        /// <summary>
        /// Sends a RDM command to the specified root device.
        /// </summary>
        /// <param name="command">The RDM command.</param>
        /// <param name="manufacturerId">The manufacturer identifier.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="subDeviceId">The sub device identifier.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="command" /> ist null.</exception>
        /// <exception cref="ScriptLicenseEndedException">There is no license or trial period to communicate with the RDM device.</exception>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            // The command is validated before the license check.
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // Same as the root-device overload, with subDeviceId selecting the sub device under
            // that root device.
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)Hub.Instance).Send(Hub.Instance.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId, subDeviceId);
        }


        /// <summary>
        /// Sends a RDM command to the specified root- or sub device by it's id.
        /// </summary>
        /// <param name="command">The RDM command.</param>
        /// <param name="rdmDeviceId">The RDM device identifier.</param>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="command" /> or <paramref name="rdmDeviceId" /> ist null.</exception>
        /// <exception cref="ScriptLicenseEndedException">There is no license or trial period to communicate with the RDM device.</exception>
        /// <example>
        /// <para>This example shows how to send an RDM power state command to an rdm root device, selected by the US connector number, the Ip address, and the ethernet port.</para>
        /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm_Send" language="csharp" />
        /// </example>
        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            // Both arguments are checked before the license, so either null gives
            // ArgumentNullException without a license lookup.
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (rdmDeviceId == null)
            {
                throw new ArgumentNullException(nameof(rdmDeviceId));
            }

            // Unlike the other send overloads, this one passes the script's command object through
            // as is, without rebuilding it from pid, get flag and payload.
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)Hub.Instance).Send(command, rdmDeviceId);
        }

        #endregion IRdmCommandSender

        #region IRdmControllerProvider

        /// <summary>
        /// Gets the controller by controller information.
        /// </summary>
        /// <param name="controllerInfo">The controller information.</param>
        /// <returns>Controller.</returns>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="controllerInfo" /> is null.</exception>
        /// <exception cref="ScriptLicenseEndedException">There is no license or trial period to communicate with the RDM device.</exception>
        /// <exception cref="RdmControllerNotFoundException">Controller not found.</exception>
        /// <example>
        /// <para>This example shows how to get the first display port of an rdm controller grabbed by a controllerInfo instance.</para>
        /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm_GetController_ByIp" language="csharp" />
        /// </example>
        public IRdmController GetControllerByControllerInfo(IControllerInfo controllerInfo)
        {
            // Only controllerInfo.Id is used for the lookup. Every other value in controllerInfo
            // is ignored.
            if (controllerInfo == null)
            {
                throw new ArgumentNullException(nameof(controllerInfo));
            }

            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            // A null result from the hub means no match and is turned into
            // RdmControllerNotFoundException, so callers never get null back.
            var controller = Hub.Instance.GetControllerById(controllerInfo.Id);
            if (controller != null)
            {
                return new RdmController(controller);
            }

            throw new RdmControllerNotFoundException("Controller not found.");
        }


        /// <summary>
        /// Gets the controller by IP address of the RDM controller.
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        /// <returns>Controller.</returns>
        /// <exception cref="ArgumentException">Parameter <paramref name="ipAddress" /> is null or empty.</exception>
        /// <exception cref="ScriptLicenseEndedException">There is no license or trial period to communicate with the RDM device.</exception>
        /// <exception cref="RdmControllerNotFoundException">Controller not found.</exception>
        /// <example>
        /// <para>This example shows how to get the controller by the Ip address of the rdm controller.</para>
        /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm_GetController_ByIp" language="csharp" />
        /// </example>
        public IRdmController GetControllerByIp(string ipAddress)
        {
            // Both null and "" raise ArgumentException, whose message is the parameter name.
            if (string.IsNullOrEmpty(ipAddress))
            {
                throw new ArgumentException(nameof(ipAddress));
            }

            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            // The string is passed to the hub unparsed, so a badly formed address ends up as not
            // found here.
            var controller = Hub.Instance.GetControllerByIp(ipAddress);
            if (controller != null)
            {
                return new RdmController(controller);
            }

            throw new RdmControllerNotFoundException("Controller not found.");
        }


        /// <summary>
        /// Gets the RDM controller by Ip address.
        /// </summary>
        /// <param name="ipAddress">The Ip address.</param>
        /// <returns>Controller.</returns>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="ipAddress" /> is null.</exception>
        /// <exception cref="RdmControllerNotFoundException">Controller not found.</exception>
        public IRdmController GetControllerByIp(System.Net.IPAddress ipAddress)
        {
            // Only null is rejected. Any IPAddress value that matches no controller raises
            // RdmControllerNotFoundException.
            if (ipAddress == null)
            {
                throw new ArgumentNullException(nameof(ipAddress));
            }

            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            var controller = Hub.Instance.GetControllerByIp(ipAddress);
            if (controller != null)
            {
                return new RdmController(controller);
            }

            throw new RdmControllerNotFoundException("Controller not found.");
        }


        /// <summary>
        /// Gets the controller by display name of the controller.
        /// </summary>
        /// <param name="displayName">Display name specified for the controller.</param>
        /// <returns>Controller.</returns>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="displayName" /> is null.</exception>
        /// <exception cref="RdmControllerNotFoundException">Controller not found.</exception>
        /// <example>
        /// <para>This example shows how to get the first display port of an rdm controller grabbed by it's display name.</para>
        /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm_GetController_ByName" language="csharp" />
        /// </example>
        public IRdmController GetControllerByDisplayName(string displayName)
        {
            // Only null is rejected. An empty name goes to the hub lookup.
            if (displayName == null)
            {
                throw new ArgumentNullException(nameof(displayName));
            }

            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            var controller = Hub.Instance.GetControllerByDisplayName(displayName);
            if (controller != null)
            {
                return new RdmController(controller);
            }

            throw new RdmControllerNotFoundException("Controller not found.");
        }

        /// <summary>
        /// Gets the controller by identifier of the controller.
        /// </summary>
        /// <param name="controllerId">Controller identifier.</param>
        /// <returns>Controller.</returns>
        /// <exception cref="ScriptLicenseEndedException">There is no license or trial period to communicate with the RDM device.</exception>
        /// <exception cref="ArgumentException">Parameter <paramref name="controllerId"/> is equal Guid.Empty</exception>
        /// <exception cref="RdmControllerNotFoundException">Controller not found.</exception>
        /// <example>
        /// <para>This example shows how to get the first display port of an rdm controller grabbed by it's controller identifier name.</para>
        /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm_GetController_ById" language="csharp" />
        /// </example>
        public IRdmController GetControllerById(Guid controllerId)
        {
            // Guid.Empty is refused before the license check.
            if (controllerId == Guid.Empty)
            {
                throw new ArgumentException("Value must not be Guid.Empty.");
            }

            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            // Not found becomes an exception, never a null return.
            var controller = Hub.Instance.GetControllerById(controllerId);
            if (controller != null)
            {
                return new RdmController(controller);
            }

            throw new RdmControllerNotFoundException("Controller not found.");
        }

        #endregion IRdmControllerProvider

        #region IRdmPortProvider

        /// <summary>
        /// Gets the port by controller information.
        /// </summary>
        /// <param name="controllerId">The controller identifier.</param>
        /// <param name="portIndex">Index of the port.</param>
        /// <returns>The port with the specified <paramref name="portIndex" /> of the controller with the specified <paramref name="controllerId" />.</returns>
        /// <exception cref="ScriptLicenseEndedException">There is no license or trial period to communicate with the RDM device.</exception>
        /// <exception cref="ArgumentException">Parameter <paramref name="controllerId"/> is equal Guid.Empty</exception>
        /// <exception cref="RdmPortNotFoundException">Port not found.</exception>
        /// <example>
        /// <para>This example shows how to get the first display port of an rdm controller grabbed by the controller identifier.</para>
        /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm_GetPort_ById" language="csharp" />
        /// </example>
        public IRdmPort GetPortById(Guid controllerId, byte portIndex)
        {
            // Guid.Empty is refused before the license check. portIndex is not range-checked here,
            // so an index with no port ends in RdmPortNotFoundException.
            if (controllerId == Guid.Empty)
            {
                throw new ArgumentException("Value must not be Guid.Empty.");
            }

            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            var port = Hub.Instance.GetPortById(controllerId, portIndex);
            if (port != null)
            {
                return new RdmPort(port);
            }

            throw new RdmPortNotFoundException("Port not found.");
        }


        /// <summary>
        /// Gets the port by controller information.
        /// </summary>
        /// <param name="controllerInfo">The controller information.</param>
        /// <param name="portIndex">Index of the port.</param>
        /// <returns>The port with the specified <paramref name="portIndex" /> of the controller with the specified <paramref name="controllerInfo" />.</returns>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="controllerInfo" /> is null.</exception>
        /// <exception cref="ScriptLicenseEndedException">There is no license or trial period to communicate with the RDM device.</exception>
        /// <exception cref="RdmPortNotFoundException">Port not found.</exception>
        /// <example>
        /// <para>This example shows how to get the first display port of an rdm controller grabbed by a controllerInfo instance.</para>
        /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm_GetPort_ByControllerInfo" language="csharp" />
        /// </example>
        public IRdmPort GetPortByControllerInfo(IControllerInfo controllerInfo, byte portIndex)
        {
            if (controllerInfo == null)
            {
                throw new ArgumentNullException(nameof(controllerInfo));
            }

            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            // Only controllerInfo.Id and portIndex select the port.
            var port = Hub.Instance.GetPortById(controllerInfo.Id, portIndex);
            if (port != null)
            {
                return new RdmPort(port);
            }

            throw new RdmPortNotFoundException("Port not found.");
        }


        /// <summary>
        /// Gets the port by Ip address of the rdm controller.
        /// </summary>
        /// <param name="ip">The Ip address of the rdm controller.</param>
        /// <param name="portIndex">Index of the port, start with 0.</param>
        /// <returns>The port with the specified <paramref name="portIndex" /> of the controller with the Ip address <paramref name="ip" />.</returns>
        /// <exception cref="ScriptLicenseEndedException">There is no license or trial period to communicate with the RDM device.</exception>
        /// <exception cref="RdmPortNotFoundException">Port not found.</exception>
        /// <example>
        /// <para>This example shows how to get the first display port of an rdm controller by the Ip address.</para>
        /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm_GetPort_ByIp" language="csharp" />
        /// </example>
        public IRdmPort GetPortByIp(string ip, byte portIndex)
        {
            // Only null is rejected. An empty string goes to the hub lookup.
            if (ip == null)
            {
                throw new ArgumentNullException(nameof(ip));
            }

            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            var port = Hub.Instance.GetPortByIp(ip, portIndex);
            if (port != null)
            {
                return new RdmPort(port);
            }

            throw new RdmPortNotFoundException("Port not found.");
        }


        /// <summary>
        /// Gets a port by controller name and port index.
        /// </summary>
        /// <param name="controllerName">The name of the controller.</param>
        /// <param name="portIndex">Index of the port, start with 0.</param>
        /// <returns>The port with the specified <paramref name="portIndex" /> of the controller with the display name <paramref name="controllerName" />.</returns>
        /// <exception cref="ScriptLicenseEndedException">There is no license or trial period to communicate with the RDM device.</exception>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="controllerName" /> is null.</exception>
        /// <exception cref="RdmPortNotFoundException">Port not found.</exception>
        /// <example>
        /// <para>This example shows how to get the first display port of an rdm controller grabbed by it's name.</para>
        /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm_GetPort_ByName" language="csharp" />
        /// </example>
        public IRdmPort GetPortByDisplayName(string controllerName, byte portIndex)
        {
            // Null and empty names both raise ArgumentNullException, whereas
            // GetControllerByDisplayName accepts "".
            if (string.IsNullOrEmpty(controllerName))
            {
                throw new ArgumentNullException(nameof(controllerName));
            }

            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            var port = Hub.Instance.GetPortByDisplayName(controllerName, portIndex);
            if (port != null)
            {
                return new RdmPort(port);
            }

            throw new RdmPortNotFoundException("Port not found.");
        }


        /// <summary>
        /// Returns all ports of all rdm controllers of the specified universe.
        /// </summary>
        /// <param name="universeName">The name of the universe.</param>
        /// <returns>All ports connected to the <paramref name="universeName" /> universe over all rdm controllers.</returns>
        /// <exception cref="ScriptLicenseEndedException">There is no license or trial period to communicate with the RDM device.</exception>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="universeName" /> is null.</exception>
        /// <example>
        /// <para>This example shows how to get all rdm ports of all rdm controllers which has ports connected to the universe with the name "Port_AcnIn_1".</para>
        /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm_GetPorts_ByUniverseName" language="csharp" />
        /// </example>
        public IRdmPort[] GetPortsByUniverseName(string universeName)
        {
            // Null and empty names both raise ArgumentNullException. A name with no ports gives an
            // array sized from the hub result.
            if (string.IsNullOrEmpty(universeName))
            {
                throw new ArgumentNullException(nameof(universeName));
            }

            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            // Each port is wrapped in a new RdmPort, keeping the hub's order.
            var rdmPorts = Hub.Instance.GetPortsByUniverseName(universeName);
            var wrappedRdmPorts = new IRdmPort[rdmPorts.Length];
            var i = 0;
            foreach (var rdmPort in rdmPorts)
            {
                wrappedRdmPorts[i] = new RdmPort(rdmPort);
                ++i;
            }

            return wrappedRdmPorts;
        }


        /// <summary>
        /// Creates an IRdmDeviceId instance from the passed identifier info.
        /// </summary>
        /// <param name="manufacturerId">The manufacturer id (second part of UID).</param>
        /// <param name="deviceId">The device id (last part of UID).</param>
        /// <param name="subDeviceId">The sub device identifier (= RDM sub device number).</param>
        /// <returns>The RDM device identifier.</returns>
        public IRdmDeviceId BuildDeviceId(ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            // No range check is made. Any ushort/uint/ushort combination gives a device id, and
            // subDeviceId is stored as SubDeviceIndex.
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return new RdmDeviceId
            {
                ManufacturerId = manufacturerId,
                DeviceId = deviceId,
                SubDeviceIndex = subDeviceId
            };
        }


        /// <summary>
        /// Gets all ports connected to a universe by universe identifier.
        /// </summary>
        /// <param name="universeId">The universe identifier.</param>
        /// <returns>All ports connected to the universe with the <paramref name="universeId" /> universe.</returns>
        /// <exception cref="ScriptLicenseEndedException">There is no license or trial period to communicate with the RDM device.</exception>
        /// <exception cref="ArgumentException">Parameter <paramref name="universeId"/> is equal Guid.Empty</exception>
        /// <example>
        /// <para>This example shows how to get all rdm ports of all rdm controllers which has ports connected to the universe with the identifier 66b680ed-586f-43c4-b878-fb51c9ef3600.</para>
        /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm_GetPorts_ByUniverseId" language="csharp" />
        /// </example>
        public IRdmPort[] GetPortsByUniverseId(Guid universeId)
        {
            // Guid.Empty is refused before the license check.
            if (Guid.Empty == universeId)
            {
                throw new ArgumentException("Value must not be Guid.Empty.");
            }

            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            // Each port is wrapped in a new RdmPort, keeping the hub's order.
            var rdmPorts = Hub.Instance.GetPortsByUniverseId(universeId);
            var wrappedRdmPorts = new IRdmPort[rdmPorts.Length];
            var i = 0;
            foreach (var rdmPort in rdmPorts)
            {
                wrappedRdmPorts[i] = new RdmPort(rdmPort);
                ++i;
            }

            return wrappedRdmPorts;
        }

        #endregion IRdmPortProvider

        #region IRdmRootDeviceProvider

        /// <summary>
        /// Gets the root device by UID of the root device.
        /// </summary>
        /// <param name="manufacturerId">The manufacturer identifier (first UID part).</param>
        /// <param name="deviceId">The device identifier (last UID part).</param>
        /// <returns>Returns an RDM root device instance filled with the relevant root device information.</returns>
        /// <exception cref="ScriptLicenseEndedException">There is no license or trial period to communicate with the RDM device.</exception>
        /// <exception cref="RdmRootDeviceNotFoundException">Root device not found.</exception>
        /// <example>
        /// <para>This example shows how to turn on the default identify visibility for an rdm root device by it's UID.</para>
        /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm_GetRootDevice_ByUid" language="csharp" />
        /// </example>
        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            // There is no argument validation, so every UID reaches the lookup and a missing
            // device raises RdmRootDeviceNotFoundException.
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            // The hub is reached through the IRdmRootDeviceProvider interface to get the
            // root-device lookup.
            var rootDevice = (Hub.Instance as IRdmRootDeviceProvider).GetRootDeviceByUid(manufacturerId, deviceId);
            if (rootDevice != null)
            {
                return new RdmRootDevice(rootDevice);
            }

            throw new RdmRootDeviceNotFoundException("Root device not found.");
        }

        #endregion IRdmRootDeviceProvider

        #region IRdmCommandBuilder

        /// <summary>
        /// Creates and returns a RDM command.
        /// </summary>
        /// <param name="pid">The ID of the RDM command.</param>
        /// <param name="isGetCommand">true if Get command, otherwise Set command.</param>
        /// <param name="payload">The payload data.</param>
        /// <returns>RDM command object</returns>
        public IRdmCommand BuildCommand(ushort pid, bool isGetCommand, byte[] payload)
        {
            // pid is used as given. Unlike the RdmPid overload, its bytes are not swapped.
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return new RdmCommand(pid, isGetCommand, payload);
        }


        /// <summary>
        /// Creates and returns a RDM command.
        /// </summary>
        /// <param name="pid">The ID of the RDM command.</param>
        /// <param name="isGetCommand">true if Get command, otherwise Set command.</param>
        /// <param name="payload">The payload data.</param>
        /// <returns>RDM command object</returns>
        /// <example>
        /// <para>This example shows how to turn off the default identify visibility within an RDM broadcast command.</para>
        /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\RdmExamples.cs" region="Example_Rdm_CreateRdmCommand_FromEnum" language="csharp" />
        /// </example>
        public IRdmCommand BuildCommand(RdmPid pid, bool isGetCommand, byte[] payload)
        {
            // Payload is passed unchanged. Only the pid is transformed.
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            // Array.Reverse swaps the two bytes whatever the machine's byte order, so the enum
            // value 0x1234 becomes pid 0x3412.
            var pidBytes = BitConverter.GetBytes((ushort)pid);
            Array.Reverse(pidBytes);

            return new RdmCommand(BitConverter.ToUInt16(pidBytes, 0), isGetCommand, payload);
        }

        #endregion IRdmCommandBuilder
    }
}
