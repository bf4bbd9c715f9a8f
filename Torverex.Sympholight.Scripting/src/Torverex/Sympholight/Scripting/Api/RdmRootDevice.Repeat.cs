/*
 * Wraps one RDM root device for scripts, running the scripting license check in each member before
 * reading from or sending through the wrapped device. Identity and location values are returned as
 * the wrapped device gives them. Sent commands are rebuilt by BuildCommand from the script's pid,
 * get flag and payload. Unlike RdmPort, no member checks whether RDM is active.
 */
using Torverex.Contracts.Rdm;
using Torverex.License.Contracts.Internal;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Torverex.Sympholight.Scripting.Api;

[SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Disposing the device is not done by the script")]
internal sealed class RdmRootDevice : IRdmRootDevice
{
    private readonly IRdmRootDevice _rootDevice;

    internal RdmRootDevice(IRdmRootDevice rootDevice)
    {
        if (rootDevice == null)
        {
            throw new ArgumentNullException(nameof(rootDevice));
        }

        _rootDevice = rootDevice;
    }

    public ushort ManufacturerId
    {
        get
        {
            // Reporting this getter through GetCurrentMethod lets the validator judge each
            // property on its own.
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            return _rootDevice.ManufacturerId;
        }
    }

    public uint DeviceId
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            return _rootDevice.DeviceId;
        }
    }

    public ushort SubDeviceIndex
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            return _rootDevice.SubDeviceIndex;
        }
    }

    public Guid ControllerId
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            return _rootDevice.ControllerId;
        }
    }

    public byte PortIndex
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            return _rootDevice.PortIndex;
        }
    }

    public ushort[] SubDeviceIndices
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            var subDeviceIndices = _rootDevice.SubDeviceIndices;
            // ToArray returns a new array on each read, so a script that changes its elements
            // leaves the device's own indices as they were.
            return subDeviceIndices.ToArray();
        }
    }

    public IList<IRdmProperty> Properties
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            // The list is returned as the wrapped device supplies it, with no copy or wrapping
            // here, unlike SubDeviceIndices.
            return _rootDevice.Properties;
        }
    }

    public IRdmProperty GetProperty(string identifier)
    {
        // Null and empty identifiers are both refused with ArgumentException, before the license
        // check runs.
        if (string.IsNullOrEmpty(identifier))
        {
            throw new ArgumentException("Property identifier must be username");
        }

        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        return _rootDevice.GetProperty(identifier);
    }

    public void Send(IRdmCommand command)
    {
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        // The send goes to the root device itself; the overload below names a sub-device.
        _rootDevice.Send(ScriptLicense.Validator.BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
    }

    public void Send(IRdmCommand command, ushort subDeviceId)
    {
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
        // The sub-device id is passed on as given and is not looked up in SubDeviceIndices first.
        _rootDevice.Send(ScriptLicense.Validator.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), subDeviceId);
    }
}
