/*
 * Looks up controller infos by display name, IP string or Guid, or lists all or those matching one
 * or more type filters.
 */
using System;

namespace Torverex.Contracts.Devices
{
    public interface IControllerInfos
    {
        IControllerInfo GetControllerInfoByDisplayName(string displayName);
        IControllerInfo GetControllerInfoByIp(string ip);
        IControllerInfo GetControllerInfoById(Guid id);

        IControllerInfo[] GetControllerInfosByType(params ControllerTypeFilter[] controllerTypeFilter);
        IControllerInfo[] GetControllerInfos();
    }
}
