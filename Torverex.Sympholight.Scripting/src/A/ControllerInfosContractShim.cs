/*
 * Looks up controllers for scripts by display name, IP string, id or type filter. Each method
 * first calls CheckMethodLicense with LicenseApi.Scripting and the current method. A single lookup
 * wraps a found controller in ControllerInfoContractShim and throws
 * ControllerInfoNotFoundException when Shim.P returns null. The full list is wrapped element by
 * element.
 */
using Torverex.Contracts.Devices;
using Torverex.Contracts.Exceptions;
using Torverex.License;
using Torverex.License.Contracts.Internal;
using System;
using System.Reflection;

namespace A;

[TypeShim(default(LicenseOptions))]
internal sealed class ControllerInfosContractShim : IControllerInfos
{
    public IControllerInfo GetControllerInfoByDisplayName(string displayName)
    {
        Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
        // The empty property pattern matches any non-null result, so only null reaches the throw.
        // The exception message ends with the searched value in single quotes.
        if (Shim.P.GetControllerInfoByDisplayName(displayName) is { } info)
        {
            return new ControllerInfoContractShim(info);
        }
        throw new ControllerInfoNotFoundException($"{DecodeStrings.NO_CONTROLLER} '{displayName}'");
    }

    public IControllerInfo GetControllerInfoByIp(string ip)
    {
        Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
        if (Shim.P.GetControllerInfoByIp(ip) is { } info)
        {
            return new ControllerInfoContractShim(info);
        }
        throw new ControllerInfoNotFoundException($"{DecodeStrings.NO_CONTROLLER} '{ip}'");
    }

    public IControllerInfo GetControllerInfoById(Guid id)
    {
        Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
        if (Shim.P.GetControllerInfoById(id) is { } info)
        {
            return new ControllerInfoContractShim(info);
        }
        // Format D prints the Guid as 32 hex digits with hyphens between groups of 8-4-4-4-12.
        throw new ControllerInfoNotFoundException($"{DecodeStrings.NO_CONTROLLER} '{id:D}'");
    }

    public IControllerInfo[] GetControllerInfosByType(params ControllerTypeFilter[] controllerTypeFilter)
    {
        Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
        // Unlike the other lookups, this array is returned as Shim.P gives it, and its elements
        // are not wrapped.
        return Shim.P.GetControllerInfosByType(controllerTypeFilter);
    }

    public IControllerInfo[] GetControllerInfos()
    {
        Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
        var infos = Shim.P.GetControllerInfos();
        // The array is sized from infos.Count and filled by index with one new wrapper per
        // controller, so an empty list gives an empty array.
        var result = new IControllerInfo[infos.Count];
        for (var i = 0; i < infos.Count; i++)
        {
            result[i] = new ControllerInfoContractShim(infos[i]);
        }
        return result;
    }
}
