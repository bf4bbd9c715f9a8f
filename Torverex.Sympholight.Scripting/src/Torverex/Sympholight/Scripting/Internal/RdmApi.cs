/*
 * Exposes RDM operations to scripts by forwarding each call to the ScriptingHost.Current singleton
 * and wrapping what the host returns in Rdm_Controller, Rdm_Port, Rdm_RootDevice, Rdm_DeviceId or
 * Rdm_Command objects. Each public member calls CheckMethodLicense with
 * MethodBase.GetCurrentMethod(), so the license is checked per member on every call. Argument
 * checks run before the license check, so a null or empty argument fails with an argument
 * exception before licensing is consulted. Single-object lookups throw a not-found exception
 * instead of returning null. Send and SendBroadcast cast the host to IRdmCommandSender and mostly
 * rebuild a host-side command from the script command's Pid, IsGetCommand and Payload.
 */
using System;
using System.Linq;

using Torverex.Contracts;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Rdm;
using Torverex.License.Contracts.Internal;
using Torverex.Sympholight.Scripting.Api;
using System.Reflection;

namespace Torverex.Sympholight.Scripting.Internal
{
    /// <summary>
    /// Holds no fields, so every property read and lookup creates new wrapper objects; two reads
    /// never return the same instances.
    /// </summary>
    [LicenseRequirement(LicenseOptions.ScriptingProfessional)]
    internal sealed class RdmApi : IRdm
    {
        #region Public properties 

        /// <summary>
        /// Copies the host's controller collection into a new array sized from Count, filling it by
        /// a running index in enumeration order with one new Rdm_Controller per entry, so the
        /// caller gets a snapshot.
        /// </summary>
        public IRdmController[] Controllers
        {
            get
            {
                ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                var controllers = ScriptingHost.Current.Controllers;
                IRdmController[] rdmControllers = new IRdmController[controllers.Count];
                var i = 0;
                foreach (var controller in controllers)
                {
                    rdmControllers[i] = new Rdm_Controller(controller);
                    i++;
                }
                return rdmControllers;
            }
        }       

        /// <summary>
        /// Same snapshot pattern as Controllers, but sized from the host array's Length and
        /// wrapping each entry in a new Rdm_RootDevice.
        /// </summary>
        public IRdmRootDevice[] RootDevices
        {
            get
            {
                ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                var rootDevices = ScriptingHost.Current.RootDevices;
                IRdmRootDevice[] rscRootDevices = new IRdmRootDevice[rootDevices.Length];
                var i = 0;
                foreach (var rootDevice in rootDevices)
                {
                    rscRootDevices[i] = new Rdm_RootDevice(rootDevice);
                    i++;
                }
                return rscRootDevices;
            }
        }      
        #endregion

        #region Public methods
        /// <summary>
        /// The script's command object is not sent itself; the host's BuildCommand creates a host
        /// command from Pid, IsGetCommand and Payload, and that is broadcast through
        /// IRdmCommandSender.
        /// </summary>
        public void SendBroadcast(IRdmCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(Texts.Texts.String_7202);
            }

            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)ScriptingHost.Current).SendBroadcast(ScriptingHost.Current.BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
        }

        /// <summary>
        /// Same rebuild as the one-argument broadcast, with manufacturerId passed through unchanged
        /// to the sender's two-argument overload.
        /// </summary>
        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            if(command == null )
            {
                throw new ArgumentNullException(Texts.Texts.String_7202);
            }

            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)ScriptingHost.Current).SendBroadcast(ScriptingHost.Current.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId);
        }

        /// <summary>
        /// Addresses a device by manufacturerId plus deviceId; no subdevice is given, so the
        /// sender's three-argument overload decides that part.
        /// </summary>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException(Texts.Texts.String_7202);
            }

            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)ScriptingHost.Current).Send(ScriptingHost.Current.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId);
        }

        /// <summary>
        /// Same as the three-argument Send, with subDeviceId passed through to the sender
        /// unchanged.
        /// </summary>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException(Texts.Texts.String_7202);
            }

            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)ScriptingHost.Current).Send(ScriptingHost.Current.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId, subDeviceId);
        }

        /// <summary>
        /// Unlike the other Send overloads, this passes the script's command object itself rather
        /// than a rebuilt host command; command is null-checked before rdmDeviceId.
        /// </summary>
        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException(Texts.Texts.String_7202);
            }

            if (rdmDeviceId == null)
            {
                throw new ArgumentNullException(Texts.Texts.String_7216);
            }
            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            ((IRdmCommandSender)ScriptingHost.Current).Send(command, rdmDeviceId);
        }

        /// <summary>
        /// Resolves through controllerInfo.Id with the same host call as GetControllerById, but
        /// does not reject Guid.Empty the way GetControllerById does.
        /// </summary>
        public IRdmController GetControllerByControllerInfo(IControllerInfo controllerInfo)
        {
            if (controllerInfo == null)
            {
                throw new ArgumentNullException(Texts.Texts.String_7100);
            }

            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var result = ScriptingHost.Current.GetControllerById(controllerInfo.Id);
            if (result != null)
            {
                return new Rdm_Controller(result);
            }
            else
            {
                // A missing controller always ends in RdmControllerNotFoundException, so scripts
                // cannot test the result for null.
                throw new RdmControllerNotFoundException(Texts.Texts.String_7239);
            }
        }

        /// <summary>
        /// Rejects both null and empty strings; the string reaches the host unparsed, so its format
        /// is judged there.
        /// </summary>
        public IRdmController GetControllerByIp(string ipAddress)
        {
            if (string.IsNullOrEmpty( ipAddress ))
            {
                throw new ArgumentException( Texts.Texts.String_7287 );
            }

            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var result = ScriptingHost.Current.GetControllerByIp(ipAddress);
            if (result != null)
            {
                return new Rdm_Controller(result);
            }
            else
            {
                throw new RdmControllerNotFoundException(Texts.Texts.String_7306);
            }
        }

        /// <summary>
        /// The IPAddress overload only rejects null and shares the not-found message with the
        /// string overload.
        /// </summary>
        public IRdmController GetControllerByIp(System.Net.IPAddress ipAddress)
        {
            if (ipAddress == null)
            {
                throw new ArgumentNullException( Texts.Texts.String_7287 );
            }

            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var result = ScriptingHost.Current.GetControllerByIp(ipAddress);
            if (result != null)
            {
                return new Rdm_Controller(result);
            }
            else
            {
                throw new RdmControllerNotFoundException(Texts.Texts.String_7306);
            }
        }

        /// <summary>
        /// Only null is rejected here; an empty display name still reaches the host lookup.
        /// </summary>
        public IRdmController GetControllerByDisplayName(string displayName)
        {
            if (displayName == null)
            {
                throw new ArgumentNullException( Texts.Texts.String_7429 );
            }

            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var result = ScriptingHost.Current.GetControllerByDisplayName(displayName);
            if (result != null)
            {
                return new Rdm_Controller(result);
            }
            else
            {
                throw new RdmControllerNotFoundException(Texts.Texts.String_7452);
            }
        }

        /// <summary>
        /// Guid.Empty is rejected with ArgumentException before the license check; any other id
        /// goes to the host.
        /// </summary>
        public IRdmController GetControllerById(Guid controllerId)
        {
            if(controllerId == Guid.Empty)
            {
                throw new ArgumentException( Texts.Texts.String_7579 );
            }

            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var result = ScriptingHost.Current.GetControllerById(controllerId);
            if (result != null)
            {
                return new Rdm_Controller(result);
            }
            else
            {
                throw new RdmControllerNotFoundException(Texts.Texts.String_7604);
            }
        }

        /// <summary>
        /// portIndex is a byte, so 0 to 255; it is not range-checked here, and an unknown
        /// controller or port both end in RdmPortNotFoundException.
        /// </summary>
        public IRdmPort GetPortById(Guid controllerId, byte portIndex)
        {
            if (controllerId == Guid.Empty)
            {
                throw new ArgumentException(Texts.Texts.String_7579);
            }

            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var result = ScriptingHost.Current.GetPortById(controllerId, portIndex);
            if (result != null)
            {
                return new Rdm_Port(result);
            }
            else
            {
                throw new RdmPortNotFoundException(Texts.Texts.String_7711);
            }
        }

        /// <summary>
        /// Uses controllerInfo.Id with the same host GetPortById call, but reports not-found with a
        /// different message text than GetPortById.
        /// </summary>
        public IRdmPort GetPortByControllerInfo(IControllerInfo controllerInfo, byte portIndex)
        {
            if(controllerInfo == null)
            {
                throw new ArgumentNullException(Texts.Texts.String_7100);
            }

            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var result = ScriptingHost.Current.GetPortById(controllerInfo.Id, portIndex);
            if (result != null)
            {
                return new Rdm_Port(result);
            }
            else
            {
                throw new RdmPortNotFoundException(Texts.Texts.String_7859);
            }
        }

        /// <summary>
        /// Only null is rejected, while GetControllerByIp also rejects empty strings; an empty ip
        /// therefore reaches the host.
        /// </summary>
        public IRdmPort GetPortByIp(string ip, byte portIndex)
        {
            if( ip == null)
            {
                throw new ArgumentNullException( Texts.Texts.String_8011 );
            }

            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var result = ScriptingHost.Current.GetPortByIp(ip, portIndex);
            if (result != null)
            {
                return new Rdm_Port(result);
            }
            else
            {
                throw new RdmPortNotFoundException(Texts.Texts.String_8016);
            }
        }

        /// <summary>
        /// Null and empty controller names both raise ArgumentNullException.
        /// </summary>
        public IRdmPort GetPortByDisplayName(string controllerName, byte portIndex)
        {
            if (string.IsNullOrEmpty(controllerName))
            {
                throw new ArgumentNullException( Texts.Texts.String_8164 );
            }

            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var result = ScriptingHost.Current.GetPortByDisplayName(controllerName, portIndex);
            if (result != null)
            {
                return new Rdm_Port(result);
            }
            else
            {
                throw new RdmPortNotFoundException(Texts.Texts.String_8193);
            }
        }

        /// <summary>
        /// Copies the host's result into a new array of Rdm_Port wrappers in enumeration order;
        /// unlike the single-port lookups, no not-found exception is raised here.
        /// </summary>
        public IRdmPort[] GetPortsByUniverseName(string universeName)
        {
            if(string.IsNullOrEmpty(universeName))
            {
                throw new ArgumentNullException( Texts.Texts.String_8345 );
            }

            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var ports = ScriptingHost.Current.GetPortsByUniverseName(universeName);
            IRdmPort[] rdmPorts = new IRdmPort[ports.Count];
            var i = 0;
            foreach (var port in ports)
            {
                rdmPorts[i] = new Rdm_Port(port);
                i++;
            }
            return rdmPorts;
        }

        /// <summary>
        /// Builds the id locally without asking the host, so any combination of values is accepted;
        /// subDeviceId is stored as SubDeviceIndex.
        /// </summary>
        public IRdmDeviceId BuildDeviceId(ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return new Rdm_DeviceId()
            {
                ManufacturerId = manufacturerId,
                DeviceId = deviceId,
                SubDeviceIndex = subDeviceId
            };
         }

        /// <summary>
        /// Same copy pattern as GetPortsByUniverseName, with Guid.Empty rejected before the license
        /// check.
        /// </summary>
        public IRdmPort[] GetPortsByUniverseId(Guid universeId)
        {
            if(Guid.Empty == universeId)
            {
                throw new ArgumentException( Texts.Texts.String_8370 );
            }

            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var ports = ScriptingHost.Current.GetPortsByUniverseId(universeId);
            IRdmPort[] rdmPorts = new IRdmPort[ports.Count];
            var i = 0;
            foreach (var port in ports)
            {
                rdmPorts[i] = new Rdm_Port(port);
                i++;
            }
            return rdmPorts;
        }

        /// <summary>
        /// Casts the host to IRdmRootDeviceProvider and wraps a match in a new Rdm_RootDevice; no
        /// match throws RdmRootDeviceNotFoundException.
        /// </summary>
        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var result = ((IRdmRootDeviceProvider)ScriptingHost.Current).GetRootDeviceByUid(manufacturerId, deviceId);
            if (result != null)
            {
                return new Rdm_RootDevice(result);
            }
            else
            {
                throw new RdmRootDeviceNotFoundException(Texts.Texts.String_8391);
            }
        }

        /// <summary>
        /// The numeric pid is stored exactly as given; compare the RdmPid overload, which swaps its
        /// bytes.
        /// </summary>
        public IRdmCommand BuildCommand(ushort pid, bool isGetCommand, byte[] payload)
        {
            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return new Rdm_Command(pid, isGetCommand, payload);
        }

        /// <summary>
        /// The two bytes of the enum value are swapped before use, whatever the platform's byte
        /// order: a value of 0x1234 becomes bytes {0x34,0x12} on little-endian, reversed to
        /// {0x12,0x34}, read back as 0x3412. So the same number passed to the two overloads yields
        /// different Pid values.
        /// </summary>
        public IRdmCommand BuildCommand(RdmPid pid, bool isGetCommand, byte[] payload)
        {
            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            byte[] pidArray = BitConverter.GetBytes((ushort)pid);
            Array.Reverse(pidArray);

            return new Rdm_Command(BitConverter.ToUInt16(pidArray, 0), isGetCommand, payload);
        }
        #endregion
    }
}
