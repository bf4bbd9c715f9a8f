/*
 * Exposes device lookup to scripts. Each public method first passes its own method metadata to the
 * active license validator's CheckMethodLicense, then queries that same validator for devices.
 * Single lookups and both list queries pass results through GetValidDevice, which wraps e.Net
 * devices in IENetDeviceImpl and returns null for any other device. Single lookups turn that null
 * into DeviceNotFoundException, and list queries drop it. The class holds no state of its own;
 * everything it reads comes from LicenseImplementationManager.ActiveLicenseValidator.
 */
namespace Torverex.Sympholight.Scripting.ApiImplementations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Contracts.Devices;
    using Contracts.Exceptions;
    using Licensing;
    using License.Contracts.Internal;

    /// <summary>
    /// Implementation of the IDevices interface for Sympholight scripting,
    /// specifically designed to conceal any non-Sympholight Software SDK implementations.
    /// </summary>
    [License(default(LicenseOptions))]
    internal sealed class DeviceImpl : IDevices
    {
        /// <inheritdoc />
        public void EnableAutomaticDeviceReplacement()
        {
            // The license check runs before the replacement setting is changed, and
            // GetCurrentMethod hands the validator this method's own metadata.
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());
            LicenseImplementationManager.ActiveLicenseValidator.EnableAutomaticDeviceReplacement();
        }

        /// <inheritdoc />
        public void DisableAutomaticDeviceReplacement()
        {
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());
            LicenseImplementationManager.ActiveLicenseValidator.DisableAutomaticDeviceReplacement();
        }

        /// <inheritdoc />
        public IDevice GetDeviceByDisplayName(string displayName)
        {
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());

            // The as cast turns both a missing device and a device that is not e.Net into null, so
            // either case ends in DeviceNotFoundException instead of a cast exception.
            var symphonyDevice = LicenseImplementationManager.ActiveLicenseValidator
                .GetDeviceByDisplayName(displayName) as IENetDevice;

            if (symphonyDevice != null)
            {
                // Wrapping puts IENetDeviceImpl in front of the validator's device object, so
                // every operation a script calls on it gets the online check first.
                return new IENetDeviceImpl(symphonyDevice);
            }

            throw new DeviceNotFoundException($"Device not found using DisplayName: {displayName}.");
        }

        /// <inheritdoc />
        public IDevice GetDeviceByIp(string ip)
        {
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());

            // GetValidDevice yields null both when the validator finds nothing and when it finds a
            // device that is not e.Net, so the throw below covers both cases.
            var device = GetValidDevice(LicenseImplementationManager.ActiveLicenseValidator.GetDeviceByIp(ip));
            if (device != null)
            {
                return device;
            }

            throw new DeviceNotFoundException($"Can not find device for IP: {ip}.");
        }

        /// <inheritdoc />
        public IDevice GetDeviceById(Guid id)
        {
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());

            var device = GetValidDevice(LicenseImplementationManager.ActiveLicenseValidator.GetDeviceById(id));
            if (device != null)
            {
                return device;
            }

            throw new DeviceNotFoundException($"Can not find device for ID: {id}.");
        }

        /// <inheritdoc />
        public IDevice GetDeviceByControllerInfo(IControllerInfo controllerInfo)
        {
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());

            var device = GetValidDevice(LicenseImplementationManager.ActiveLicenseValidator
                .GetDeviceByControllerInfo(controllerInfo));
            if (device != null)
            {
                return device;
            }

            // The message embeds controllerInfo through its ToString, so its wording depends on
            // how that type formats itself.
            throw new DeviceNotFoundException($"Can not find device for controller info: {controllerInfo}.");
        }

        /// <inheritdoc />
        public IDevice[] GetDevicesByType(params ControllerTypeFilter[] deviceTypeFilter)
        {
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());

            // The validator's array is returned as it comes, without passing through
            // GetValidDevice.
            return LicenseImplementationManager.ActiveLicenseValidator.GetDevicesByType(deviceTypeFilter);
        }

        /// <inheritdoc />
        public IDevice[] GetDevices()
        {
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());

            var originDevices = LicenseImplementationManager.ActiveLicenseValidator.GetDevices();
            // Capacity is the full source count, an upper bound because devices that are not e.Net
            // are skipped. For example, 5 source devices of which 3 are e.Net give a 3-element
            // array.
            IList<IDevice> validDevices = new List<IDevice>(originDevices.Count);
            for (var i = 0; i < originDevices.Count; i++)
            {
                var device = GetValidDevice(originDevices[i]);
                if (device != null)
                {
                    validDevices.Add(device);
                }
            }

            return validDevices.ToArray();
        }

        /// <inheritdoc />
        public IENetDevice[] GetENetDevices()
        {
            LicenseImplementationManager.ActiveLicenseValidator.CheckMethodLicense(
                LicenseApi.SympholightScripting,
                MethodBase.GetCurrentMethod());

            var originDevices = LicenseImplementationManager.ActiveLicenseValidator.GetENetDevices();
            IList<IENetDevice> validDevices = new List<IENetDevice>(originDevices.Count);
            for (var i = 0; i < originDevices.Count; i++)
            {
                // For an e.Net input, GetValidDevice always returns an IENetDeviceImpl, so this
                // pattern match succeeds for each e.Net source device and fails only on null.
                if (GetValidDevice(originDevices[i]) is IENetDevice device)
                {
                    validDevices.Add(device);
                }
            }

            return validDevices.ToArray();
        }

        /// <summary>
        /// Wraps a (discovered) device. This will return <c>null</c> in case the given device is not known or supported.
        /// </summary>
        /// <param name="device">The device to get the SL wrapper for.</param>
        /// <returns>The SL wrapper or <c>null</c>.</returns>
        private static IDevice GetValidDevice(IDevice device)
        {
            IDevice returnValue = null;
            // Any other device type, and a null device, falls through and leaves the result null.
            if (device is IENetDevice deviceENet)
            {
                returnValue = new IENetDeviceImpl(deviceENet);
            }

            return returnValue;
        }
    }
}
