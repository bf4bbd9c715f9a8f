/*
 * Exposes the state a Sympholight ENet component reads: configuration, platform features, local
 * name and ENet-capable addresses, engine timing, controller counts, mute state and the device
 * array. The DeviceFound and DeviceLost events report changes to that device set.
 * AutomaticNodeReplacementMode is the only settable member.
 */
namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using Torverex.Base.Utils;
    using Torverex.Contracts.Internal;
    using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
    public interface IENetSympholightDataProvider
    {
        bool AutomaticNodeReplacementMode { get; set; }
        ISympholightConfigurationInternal Configuration { get; }
        IPlatformFeatures PlatformFeatures { get; }
        IDateTimeProvider DateTimeProvider { get; }
        string LocalName { get; }
        List<IPAddress> LocalIPsWithEnet { get; }
        SympholightHardwareBase HardwareBase { get; }
        long EngineStartTime { get; }
        long EnginePosition { get; }
        byte EngineFps { get; }
        int LateDatagrams { get; }
        IManagedENetInterface[] GetDeviceArray();
        int ControllersInShow { get; }
        int ConnectedControllers { get; }
        bool IsMuted { get; }
        event EventHandler<ENetDeviceEventArgs> DeviceFound;
        event EventHandler<ENetDeviceEventArgs> DeviceLost;
    }
}
