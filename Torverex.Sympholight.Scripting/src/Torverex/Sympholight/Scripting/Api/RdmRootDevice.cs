/*
 * Exposes an RDM root device to scripts by wrapping another IRdmRootDevice and forwarding each
 * member to it. Every property getter and method first passes its own reflected MethodBase to the
 * license manager's CheckMethodLicense under LicenseApi.Api, and only then reads from or calls the
 * wrapped device. The two Send overloads do not pass the caller's command object through. They
 * rebuild it with the shared RdmCommandBuilder from its Pid, IsGetCommand and Payload values, and
 * the wrapped device receives the built result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Sympholight.Scripting.Management;
using Torverex.Contracts.Rdm;
using System.Reflection;
using Torverex.License.Contracts.Internal;



namespace Torverex.Sympholight.Scripting.Api
{
    internal sealed class RdmRootDevice : Contracts.Rdm.IRdmRootDevice
    {
        /// <summary>
        /// Wrapped device that every member delegates to; the constructor guarantees it is never
        /// null.
        /// </summary>
        private readonly Contracts.Rdm.IRdmRootDevice _rdmRootDevice;

        internal RdmRootDevice(Contracts.Rdm.IRdmRootDevice rdmRootDevice)
        {
            if (rdmRootDevice == null) throw new ArgumentNullException("rdmRootDevice");
            _rdmRootDevice = rdmRootDevice;
        }

        public ushort ManufacturerId
        {
            get
            {
                // Inside a getter, GetCurrentMethod yields the accessor (get_ManufacturerId here),
                // so each property is license-checked under its own accessor rather than a shared
                // key.
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Api, MethodBase.GetCurrentMethod());

                return _rdmRootDevice.ManufacturerId;
            }
        }

        public uint DeviceId
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Api, MethodBase.GetCurrentMethod());

                return _rdmRootDevice.DeviceId;
            }
        }

        public ushort SubDeviceIndex
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Api, MethodBase.GetCurrentMethod());

                return _rdmRootDevice.SubDeviceIndex;
            }
        }

        public Guid ControllerId
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Api, MethodBase.GetCurrentMethod());

                return _rdmRootDevice.ControllerId;
            }
        }

        public byte PortIndex
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Api, MethodBase.GetCurrentMethod());

                return _rdmRootDevice.PortIndex;
            }
        }

        public ushort[] SubDeviceIndices
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Api, MethodBase.GetCurrentMethod());

                // ToArray returns a new array on each call, so a script that edits the result does
                // not change the wrapped device's indices.
                return _rdmRootDevice.SubDeviceIndices.ToArray();
            }
        }

        public IList<IRdmProperty> Properties
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Api, MethodBase.GetCurrentMethod());

                // Unlike SubDeviceIndices, the list is handed back as the wrapped device returns
                // it, with no copy made here.
                return _rdmRootDevice.Properties;
            }
        }

        public IRdmProperty GetProperty(string identifier)
        {
            // Argument checks run before the license check, so a null or empty identifier throws
            // ArgumentException whether or not the call is licensed.
            if (string.IsNullOrEmpty(identifier)) throw new ArgumentException("The identifier must not be null or empty.");

            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Api, MethodBase.GetCurrentMethod());

            return _rdmRootDevice.GetProperty(identifier);
        }

        public void Send(IRdmCommand command)
        {
            if (command == null) throw new ArgumentNullException("command");

            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Api, MethodBase.GetCurrentMethod());

            // The builder's output, not the script's command object, is what reaches the wrapped
            // device, so only Pid, IsGetCommand and Payload carry over.
            _rdmRootDevice.Send(ScriptServiceLocator.RdmCommandBuilder.BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
        }

        public void Send(IRdmCommand command, ushort subDeviceId)
        {
            if (command == null) throw new ArgumentNullException("command");

            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Api, MethodBase.GetCurrentMethod());

            // Same rebuild as the single-argument overload, with subDeviceId forwarded unchanged
            // alongside the built command.
            _rdmRootDevice.Send(ScriptServiceLocator.RdmCommandBuilder.BuildCommand(command.Pid, command.IsGetCommand, command.Payload), subDeviceId);
        }
    }
}
