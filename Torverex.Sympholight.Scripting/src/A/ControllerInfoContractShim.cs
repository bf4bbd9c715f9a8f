/*
 * Wraps another IControllerInfo and forwards every property read to it unchanged, with no license
 * check of its own. ControllerInfosContractShim puts found controllers inside this wrapper, so
 * scripts get this type and not the wrapped instance.
 */
using Torverex.Contracts.Devices;
using Torverex.License;
using Torverex.License.Contracts.Internal;
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace A;

[TypeShim(default(LicenseOptions))]
internal sealed class ControllerInfoContractShim : IControllerInfo
{
    private readonly IControllerInfo _controllerInfo;

    internal ControllerInfoContractShim(IControllerInfo controllerInfo)
    {
        // A null argument throws here, so no forwarding property below needs to guard against a
        // null wrapped object.
        _controllerInfo = controllerInfo ?? throw new ArgumentNullException(nameof(controllerInfo));
    }

    public bool IsOnline => _controllerInfo.IsOnline;

    public bool IsAvailable => _controllerInfo.IsAvailable;

    public bool IsInProject => _controllerInfo.IsInProject;

    /// <summary>
    /// Nullable, so a null from the wrapped object passes straight through to the caller.
    /// </summary>
    public bool? IsInBootLoader => _controllerInfo.IsInBootLoader;

    public bool IsUpdateAvailable => _controllerInfo.IsUpdateAvailable;

    public bool IsCriticalUpdateAvailable => _controllerInfo.IsCriticalUpdateAvailable;

    public IPAddress IpAddress => _controllerInfo.IpAddress;

    public IPAddress ConnectedTo => _controllerInfo.ConnectedTo;

    public PhysicalAddress MacAddress => _controllerInfo.MacAddress;

    public string LiveName => _controllerInfo.LiveName;

    public string DisplayName => _controllerInfo.DisplayName;

    public string Type => _controllerInfo.Type;

    public string Manufacturer => _controllerInfo.Manufacturer;

    public string FirmwareVersion => _controllerInfo.FirmwareVersion;

    public Guid Id => _controllerInfo.Id;

    public ISensorInfo[] Sensors => _controllerInfo.Sensors;
}
