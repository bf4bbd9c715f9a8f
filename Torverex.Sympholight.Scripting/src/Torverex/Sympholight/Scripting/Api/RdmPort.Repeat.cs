/*
 * Wraps one RDM port for scripts, passing calls to the wrapped port after a license check through
 * ScriptLicense.Validator. Unlike the controller wrapper, the license check here runs before
 * argument checks. Every member that reads root devices or sends commands also requires RDM to be
 * active on the port, throwing InvalidOperationException otherwise. Activate, Deactivate, Index
 * and Controller are forwarded without that requirement. Results are returned as new RdmRootDevice
 * or RdmController wrappers.
 */
using Torverex.Contracts.Rdm;
using Torverex.Contracts.Exceptions;
using Torverex.License.Contracts.Internal;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torverex.Sympholight.Scripting.Api;

[SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Disposing the port is not done by the script")]
internal sealed class RdmPort : IRdmPort, IRdmCommandSender, IRdmRootDeviceProvider
{
    private readonly IRdmPort _rdmPort;

    internal RdmPort(IRdmPort rdmPort)
    {
        if (rdmPort == null)
        {
            throw new ArgumentNullException(nameof(rdmPort));
        }

        _rdmPort = rdmPort;
    }

    public bool IsRdmActive
    {
        get
        {
            // The other members read IsRdmActive through this property, so those calls run the
            // license check twice, once for themselves and once for this getter.
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            return _rdmPort.IsRdmActive;
        }
    }

    public byte Index
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            return _rdmPort.Index;
        }
    }

    public IRdmRootDevice[] RootDevices
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            // The active check follows the license check; on an inactive port no root devices are
            // requested from the wrapped port.
            if (!IsRdmActive)
            {
                throw new InvalidOperationException("Rdm is not active for this port");
            }

            var rdmRootDevices = _rdmPort.RootDevices;
            // Each read builds a new array of new RdmRootDevice wrappers, one per device, so two
            // reads give different objects for the same devices.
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

    public IRdmController Controller
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            var rdmController = _rdmPort.Controller;
            // A port with no controller raises RdmControllerNotFoundException instead of returning
            // null; otherwise a new RdmController wrapper is returned each time.
            if (rdmController != null)
            {
                return new RdmController(rdmController);
            }

            throw new RdmControllerNotFoundException("Rdm controller not found");
        }
    }

    public void Activate()
    {
        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        // There is no active-state check here, so a script can call this on an inactive port.
        _rdmPort.Activate();
    }

    public void Deactivate()
    {
        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        _rdmPort.Deactivate();
    }

    public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
    {
        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        // The activity check comes before the lookup, so an inactive port gives
        // InvalidOperationException rather than a not-found exception.
        if (!IsRdmActive)
        {
            throw new InvalidOperationException("Rdm is not active for this port");
        }

        var rootDevice = _rdmPort.GetRootDeviceByUid(manufacturerId, deviceId);
        if (rootDevice != null)
        {
            return new RdmRootDevice(rootDevice);
        }

        throw new RdmRootDeviceNotFoundException("Rdm root device with the given UID was not found on this port");
    }

    public void SendBroadcast(IRdmCommand command)
    {
        // Here the license check runs first, then the null check, then the activity check; a null
        // command on an inactive port therefore fails with ArgumentNullException.
        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        if (!IsRdmActive)
        {
            throw new InvalidOperationException("Rdm is not active for this port");
        }

        // The wrapped port receives the command built by BuildCommand from the pid, get flag and
        // payload, not the script's object.
        _rdmPort.SendBroadcast(ScriptLicense.Validator.BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
    }

    public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
    {
        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        if (!IsRdmActive)
        {
            throw new InvalidOperationException("Rdm is not active for this port");
        }

        // The broadcast is limited to the given manufacturer id, which is passed on unchanged.
        _rdmPort.SendBroadcast(ScriptLicense.Validator.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId);
    }

    public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
    {
        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        if (!IsRdmActive)
        {
            throw new InvalidOperationException("Rdm is not active for this port");
        }
        
        // Targets one device by manufacturer and device id after the same three checks.
        _rdmPort.Send(ScriptLicense.Validator.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId);
    }

    public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
    {
        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        if (!IsRdmActive)
        {
            throw new InvalidOperationException("Rdm is not active for this port");
        }

        // The sub-device id is forwarded as given; it is not compared with the device's
        // SubDeviceIndices.
        _rdmPort.Send(ScriptLicense.Validator.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId, subDeviceId);
    }

    public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
    {
        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        // Both arguments must be non-null before the activity check is made.
        if (rdmDeviceId == null)
        {
            throw new ArgumentNullException(nameof(rdmDeviceId));
        }

        if (!IsRdmActive)
        {
            throw new InvalidOperationException("Rdm is not active for this port");
        }

        _rdmPort.Send(command, rdmDeviceId);
    }
}
