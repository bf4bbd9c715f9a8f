/*
 * Exposes device lookup and the automatic device replacement switch to scripts. Every public
 * method first asks the license manager to check the calling method against LicenseApi.System,
 * then forwards to the IDeviceManager resolved through ServiceLocator. Devices that come back are
 * wrapped in ENetDeviceProxy, and any device that is not an IENetDevice is treated as absent. The
 * single-device lookups throw DeviceNotFoundException when nothing can be wrapped, while the array
 * methods just leave such devices out.
 */
using Torverex.Contracts.Devices;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Internal;
using Torverex.License.Contracts.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace Torverex.AutofacLicenseProtectorProxy.Torverex.Contracts.Devices
{
    /// <summary>
    /// Unlike DmxProxy, this proxy sets neither SingleInstance nor Disposable, and it holds no
    /// state of its own.
    /// </summary>
    [LicenseProxy(LicenseOptions.None)]
    internal sealed class DevicesProxy : IDevices
    {
        public DevicesProxy() {
            
        }
        public void EnableAutomaticDeviceReplacement()
        {
            // The license check runs before the device manager is touched, so a refused check
            // stops the call before any device state changes.
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            ServiceLocator<IDeviceManager>.Instance.EnableAutomaticDeviceReplacement();
        }
        public void DisableAutomaticDeviceReplacement()
        {
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            ServiceLocator<IDeviceManager>.Instance.DisableAutomaticDeviceReplacement();
        }
        public IDevice GetDeviceByDisplayName(string displayName)
        {
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            // The cast is done here rather than through WrapDevice. A null result and a device
            // that is not an IENetDevice both end up in the same not-found exception.
            IENetDevice enetDevice = ServiceLocator<IDeviceManager>.Instance.GetDeviceByDisplayName(displayName) as IENetDevice;
            if (enetDevice != null)
            {
                return new ENetDeviceProxy(enetDevice);
            }
            throw new DeviceNotFoundException("No device with DisplayName '" + displayName + "' found.");
        }
        public IDevice GetDeviceByIp(string ip)
        {
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            IDevice result;
            // WrapDevice returns null both when the manager finds nothing and when the device is
            // not an IENetDevice, so either case throws.
            if ((result = DevicesProxy.WrapDevice(ServiceLocator<IDeviceManager>.Instance.GetDeviceByIp(ip))) == null)
            {
                throw new DeviceNotFoundException("No device with IP '" + ip + "' found.");
            }
            return result;
        }
        public IDevice GetDeviceById(Guid id)
        {
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            IDevice result;
            if ((result = DevicesProxy.WrapDevice(ServiceLocator<IDeviceManager>.Instance.GetDeviceById(id))) == null)
            {
                // The Guid is formatted with its default ToString form inside the message.
                throw new DeviceNotFoundException(string.Format("No device with Id '{0}' found.", id));
            }
            return result;
        }
        public IDevice GetDeviceByControllerInfo(IControllerInfo controllerInfo)
        {
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            IDevice result;
            if ((result = DevicesProxy.WrapDevice(ServiceLocator<IDeviceManager>.Instance.GetDeviceByControllerInfo(controllerInfo))) == null)
            {
                // The controller info appears in the message through its ToString. A null argument
                // formats as an empty string.
                throw new DeviceNotFoundException(string.Format("No device with ControllerInfo '{0}' found.", controllerInfo));
            }
            return result;
        }
        public IDevice[] GetDevicesByType(params ControllerTypeFilter[] deviceTypeFilter)
        {
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            // Each result goes through WrapDevice; devices that are not IENetDevice are dropped.
            return ServiceLocator<IDeviceManager>.Instance.GetDevicesByType(deviceTypeFilter).Select(device => DevicesProxy.WrapDevice(device)).Where(device => device != null).ToArray<IDevice>();
        }
        public IDevice[] GetDevices()
        {
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            // This applies the same wrap-then-filter as GetDevicesByType, written in query syntax.
            // For example, if the manager returns three devices and one is not an IENetDevice, the
            // array holds two proxies.
            IEnumerable<IDevice> result = from device in ServiceLocator<IDeviceManager>.Instance.GetDevices()
                                    select DevicesProxy.WrapDevice(device) into device
                                    where device != null
                                    select device;
            return result.ToArray<IDevice>();
        }
        public IENetDevice[] GetENetDevices()
        {
            ServiceLocator<ILicenseManager>.Instance.CheckMethodLicense(LicenseApi.System, MethodBase.GetCurrentMethod());
            // The cast to IENetDevice cannot fail, because WrapDevice yields only ENetDeviceProxy
            // instances or null, and nulls are filtered out first.
            IList<IENetDevice> result = (from device in ServiceLocator<IDeviceManager>.Instance.GetENetDevices()
                                         select DevicesProxy.WrapDevice(device) into device
                                         where device != null
                                         select (IENetDevice)device).ToList<IENetDevice>();
            return result.ToArray<IENetDevice>();
        }
        /// <summary>
        /// Each call creates a new proxy, so looking up the same device twice gives two distinct
        /// wrapper objects. A null input falls through the 'as' cast and returns null.
        /// </summary>
        private static IDevice WrapDevice(IDevice device)
        {
            IDevice iDevice = null;
            IENetDevice enetDevice = device as IENetDevice;
            if (enetDevice != null)
            {
                iDevice = new ENetDeviceProxy(enetDevice);
            }
            return iDevice;
        }
    }
}
