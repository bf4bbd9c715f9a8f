/*
 * Wraps an RDM controller for scripts. Each public member calls
 * ScriptLicense.Validator.CheckMethodLicense with the scripting API and the running method, then
 * forwards to the wrapped controller. Ports and root devices that come back are wrapped in RdmPort
 * and RdmRootDevice, so objects reached from here pass through the same checks. Most send
 * overloads do not hand the script's command on as it is. Instead they pass a command rebuilt by
 * the validator's BuildCommand from the pid, get flag and payload.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torverex.Contracts.Rdm;
using Torverex.Contracts.Exceptions;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Api;

[SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Disposing the controller is not done by the script")]
internal sealed class RdmController : IRdmController, IRdmCommandSender, IRdmRootDeviceProvider
{
    private readonly IRdmController _rdmController;

    internal RdmController(IRdmController rdmController)
    {
        if (rdmController == null)
        {
            throw new ArgumentNullException(nameof(rdmController));
        }

        _rdmController = rdmController;
    }

    public string Name
    {
        get
        {
            // GetCurrentMethod yields this getter itself, so the validator is told exactly which
            // member is being used; the same pattern repeats in every member.
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            return _rdmController.Name;
        }
    }

    public Guid Id
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            return _rdmController.Id;
        }
    }

    public IRdmPort[] Ports
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            var rdmPorts = _rdmController.Ports;
            // A new array and new wrappers are made on each read: a controller with three ports
            // gives three fresh RdmPort objects every time, and one with none gives an empty
            // array.
            var ports = new IRdmPort[rdmPorts.Length];
            var i = 0;
            foreach (var port in rdmPorts)
            {
                ports[i] = new RdmPort(port);
                i++;
            }

            return ports;
        }
    }

    public IRdmRootDevice[] RootDevices
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            var rdmRootDevices = _rdmController.RootDevices;
            var rootDevices = new IRdmRootDevice[rdmRootDevices.Length];
            var i = 0;
            foreach (var rootDevice in rdmRootDevices)
            {
                rootDevices[i] = new RdmRootDevice(rootDevice);
                i++;
            }

            return rootDevices;
        }
    }

    public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
    {
        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        var rootDevice = _rdmController.GetRootDeviceByUid(manufacturerId, deviceId);
        // A null result from the wrapped controller becomes RdmRootDeviceNotFoundException, so
        // callers never get null back.
        if (rootDevice != null)
        {
            return new RdmRootDevice(rootDevice);
        }

        throw new RdmRootDeviceNotFoundException("Rdm root device with the given UID was not found");
    }

    public void SendBroadcast(IRdmCommand command)
    {
        // The null check runs before the license check, so a null command fails with
        // ArgumentNullException whether or not the license check would pass.
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        // BuildCommand is given only the pid, get flag and payload, and its result, not the
        // script's object, is what gets sent.
        _rdmController.SendBroadcast(ScriptLicense.Validator.BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
    }

    public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
    {
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        // Same as the single-argument broadcast, with the manufacturer id passed through
        // unchanged.
        _rdmController.SendBroadcast(ScriptLicense.Validator.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId);
    }

    public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
    {
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        // Addresses one device by manufacturer and device id; the ids are not checked here.
        _rdmController.Send(ScriptLicense.Validator.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId);
    }

    public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
    {
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        // Adds a sub-device id to the addressed send; all three ids go through unchanged.
        _rdmController.Send(ScriptLicense.Validator.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId, subDeviceId);
    }

    public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
    {
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        // Both arguments are checked for null before the license check.
        if (rdmDeviceId == null)
        {
            throw new ArgumentNullException(nameof(rdmDeviceId));
        }

        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        _rdmController.Send(command, rdmDeviceId);
    }
}
