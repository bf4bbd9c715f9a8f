/*
 * Gives scripts license-checked access to the devices known to the bridge, wrapping each
 * IENetDevice it hands out in a new ENetDevice. Each public method first calls CheckMethodLicense
 * with DevicesApi and the current method, then queries the bridge. The single-device lookups throw
 * DeviceNotFoundException when the bridge result is not an IENetDevice, null included. The list
 * methods silently drop such entries instead. GetDevicesByType differs from the rest: it returns
 * the bridge's array without wrapping or filtering.
 */
using System.Collections.Generic;
using System.Reflection;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Exceptions;
using Torverex.License.Contracts.Internal;
using static Torverex.Sympholight.Scripting.Providers.ScriptingBridge;

namespace Torverex.Sympholight.Scripting.Providers
{
    [LicensedApi(LicenseOptions.None)]
    internal sealed class DevicesProvider : IDevices
    {
        public void EnableAutomaticDeviceReplacement()
        {
            // Every public method here begins with this same check, so the bridge is queried only
            // after it returns.
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());

            Bridge.EnableAutomaticDeviceReplacement();
        }

        public void DisableAutomaticDeviceReplacement()
        {
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());

            Bridge.DisableAutomaticDeviceReplacement();
        }

        public IDevice GetDeviceByDisplayName(string displayName)
        {
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());

            // This pattern match has the same effect as GetDeviceOrNull: a null result or any
            // non-ENet device falls through to the exception.
            if (Bridge.GetDeviceByDisplayName(displayName) is IENetDevice eNetDevice)
            {
                return new ENetDevice(eNetDevice);
            }

            throw new DeviceNotFoundException(
                $"The device by display name: {displayName} is not a valid ENet device.");
        }

        public IDevice GetDeviceByIp(string ip)
        {
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());

            // GetDeviceOrNull turns both a missing device and a non-ENet device into null, so
            // either case reaches the exception below.
            IDevice device = GetDeviceOrNull(Bridge.GetDeviceByIp(ip));
            if (device != null)
            {
                return device;
            }

            throw new DeviceNotFoundException(
                $"The device by ip: {ip} is not a valid ENet device.");
        }

        public IDevice GetDeviceById(System.Guid id)
        {
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());

            IDevice device = GetDeviceOrNull(Bridge.GetDeviceById(id));
            if (device != null)
            {
                return device;
            }

            throw new DeviceNotFoundException(
                $"The device by id: {id} is not a valid ENet device.");
        }

        public IDevice GetDeviceByControllerInfo(IControllerInfo controllerInfo)
        {
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());

            IDevice device = GetDeviceOrNull(Bridge.GetDeviceByControllerInfo(controllerInfo));
            if (device != null)
            {
                return device;
            }

            throw new DeviceNotFoundException(
                $"The device by controller info: {controllerInfo} is not a valid ENet device.");
        }

        public IDevice[] GetDevicesByType(
            params ControllerTypeFilter[] deviceTypeFilter)
        {
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());
            // The bridge's array is passed through as is, with no ENetDevice wrapping and no
            // filtering, so its entries are whatever the bridge supplied.
            return Bridge
                .GetDevicesByType(
                    deviceTypeFilter);
        }

        public IDevice[] GetDevices()
        {
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());
            var foundDevices = Bridge.GetDevices();
            // Capacity is the bridge's Count, the largest size the result can reach. For example,
            // three found devices of which one is not an ENet device give a two-element array.
            var devices = new List<IDevice>(foundDevices.Count);
            for (var i = 0; i < foundDevices.Count; i++)
            {
                IDevice device = GetDeviceOrNull(foundDevices[i]);
                if (device != null)
                {
                    devices.Add(device);
                }
            }

            return devices.ToArray();
        }

        public IENetDevice[] GetENetDevices()
        {
            Bridge.CheckMethodLicense(
                LicenseApi.DevicesApi,
                MethodBase.GetCurrentMethod());
            var foundEnetDevices = Bridge.GetENetDevices();
            var ENetDevices = new List<IENetDevice>(foundEnetDevices.Count);
            for (int i = 0; i < foundEnetDevices.Count; i++)
            {
                // Only entries whose wrapper passes this IENetDevice test are kept; a null from
                // GetDeviceOrNull always fails it.
                if (GetDeviceOrNull(foundEnetDevices[i]) is IENetDevice device)
                {
                    ENetDevices.Add(device);
                }
            }

            return ENetDevices.ToArray();
        }

        /// <summary>
        /// Each call builds a new ENetDevice, so two lookups of the same device give distinct
        /// wrapper objects. Any other input, null included, yields null.
        /// </summary>
        private static IDevice GetDeviceOrNull(IDevice device)
        {
            IDevice providerDevice = null;
            if (device is IENetDevice eNetDevice)
            {
                providerDevice = new ENetDevice(eNetDevice);
            }

            return providerDevice;
        }
    }
}
