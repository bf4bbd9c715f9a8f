/*
 * Gives scripts access to the devices known to the devices provider in ScriptServiceLocator. Each
 * public member first runs the license check for the current method and then delegates to the
 * provider. Lookup results go through CreateDevice, which wraps only IENetDevice instances in an
 * ENetDevice. Any other kind of device is therefore treated as absent: single lookups throw
 * DeviceNotFoundException, and the array methods leave it out. The class holds no state of its
 * own, so every call reads the provider afresh.
 */
using Torverex.Contracts.Devices;
using Torverex.Contracts.Exceptions;
using Torverex.Sympholight.Scripting.Management;
using License;
using License.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Logging;
using Torverex.License.Contracts.Internal;
using System.Reflection;

namespace Torverex.Sympholight.Scripting.Providers
{
    /// <summary>
    /// The class-level attribute and the per-method CheckMethodLicense call are both present; every
    /// public member runs the check before it touches the provider.
    /// </summary>
    [ScriptLicense(LicenseOptions.NoLicense)]
    sealed internal class Devices : IDevices
    {
        public void EnableAutomaticDeviceReplacement()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            // Only forwards to the provider; the replacement setting lives there, and this class
            // keeps no flag of its own.
            ScriptServiceLocator.DevicesProvider.EnableAutomaticDeviceReplacement();
        }

        public void DisableAutomaticDeviceReplacement()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            ScriptServiceLocator.DevicesProvider.DisableAutomaticDeviceReplacement();
        }

        public IDevice GetDeviceByDisplayName(string displayName)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            // The type pattern fails both for a null result and for a device that is not an
            // IENetDevice, so both cases reach the throw below. This gives the same outcome as
            // routing the result through CreateDevice.
            if (ScriptServiceLocator.DevicesProvider.GetDeviceByDisplayName(displayName) is IENetDevice eNetDevice)
                return new ENetDevice(eNetDevice);
            
            throw new DeviceNotFoundException($"A device with the display name {displayName} could not be found.");
        }

        public IDevice GetDeviceByIp(string ip)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            // CreateDevice returns null both when the provider finds nothing and when the device
            // is of another kind, so one exception covers both cases.
            var device = CreateDevice(ScriptServiceLocator.DevicesProvider.GetDeviceByIp(ip));
            if (device != null) 
                return device;

            throw new DeviceNotFoundException($"A device with the IP address {ip} could not be found.");
        }

        public IDevice GetDeviceById(Guid id)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            var device = CreateDevice(ScriptServiceLocator.DevicesProvider.GetDeviceById(id));
            if (device != null)
                return device;

            throw new DeviceNotFoundException($"A device with the id {id} could not be found.");
        }

        public IDevice GetDeviceByControllerInfo(IControllerInfo controllerInfo)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            var device = CreateDevice(ScriptServiceLocator.DevicesProvider.GetDeviceByControllerInfo(controllerInfo));
            if (device != null)
                return device;

            // The message embeds controllerInfo through its ToString, so how useful the text is
            // depends on that type.
            throw new DeviceNotFoundException($"A device with the controller info {controllerInfo} could not be found.");
        }

        /// <summary>
        /// Like the other lookups, each device goes through CreateDevice; devices that are not
        /// IENetDevice are dropped.
        /// </summary>
        public IDevice[] GetDevicesByType(params ControllerTypeFilter[] deviceTypeFilter)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            // A call with no filter arguments still passes an empty array, because of params. The
            // null filter after Select is what drops the unsupported device kinds.
            return ScriptServiceLocator.DevicesProvider.GetDevicesByType(deviceTypeFilter).Select(CreateDevice).Where(device => device != null).ToArray();
        }

        public IDevice[] GetDevices()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            var devices = ScriptServiceLocator.DevicesProvider.GetDevices();
            // The capacity is preset to the provider's count, but the result can be shorter; for
            // example, 5 devices of which 2 are IENetDevice give a 2-element array.
            var result = new List<IDevice>(devices.Length);
            for (var i = 0; i < devices.Length; i++)
            {
                var device = CreateDevice(devices[i]);
                if(device != null)
                    result.Add(device);
            }

            return result.ToArray();
        }

        public IENetDevice[] GetENetDevices()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            var devices = ScriptServiceLocator.DevicesProvider.GetENetDevices();
            var result = new List<IENetDevice>(devices.Length);
            for (var i = 0; i < devices.Length; i++)
            {
                // CreateDevice returns an ENetDevice, which implements IENetDevice, so this
                // pattern keeps every wrapped device. A null result from a non-ENet entry fails
                // the pattern and is skipped.
                if (CreateDevice(devices[i]) is IENetDevice device) 
                    result.Add(device);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns null for a null input or for any type other than IENetDevice, and the callers
        /// decide whether that null throws or is skipped. Each call builds a new wrapper, so two
        /// lookups of the same device return distinct objects.
        /// </summary>
        private static IDevice CreateDevice(IDevice device)
        {
            IDevice result = null;
            if (device is IENetDevice eNetDevice) 
                result = new ENetDevice(eNetDevice);
            return result;
        }
    }
}
