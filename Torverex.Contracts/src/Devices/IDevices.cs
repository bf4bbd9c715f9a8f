/*
 * Finds devices by display name, IP string, Guid, controller info or type filters. It also lists
 * all devices or only ENet ones, and switches automatic device replacement on or off.
 */
using System;

namespace Torverex.Contracts.Devices
{
    public interface IDevices
    {
        void EnableAutomaticDeviceReplacement();
        void DisableAutomaticDeviceReplacement();

        IDevice GetDeviceByDisplayName(string displayName);
        IDevice GetDeviceByIp(string ip);
        IDevice GetDeviceById(Guid id);
        IDevice GetDeviceByControllerInfo(IControllerInfo controllerInfo);

        IDevice[] GetDevicesByType(params ControllerTypeFilter[] deviceTypeFilter);
        IDevice[] GetDevices();
        IENetDevice[] GetENetDevices();
    }
}
