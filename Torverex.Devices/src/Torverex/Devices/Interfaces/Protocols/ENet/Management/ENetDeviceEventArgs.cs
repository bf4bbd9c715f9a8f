/*
 * Event data carrying the managed ENet interface an event concerns. The constructor stores the
 * reference without checking it, so Device may be null.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management;

public sealed class ENetDeviceEventArgs : EventArgs
{
    private readonly IManagedENetInterface device;

    public IManagedENetInterface Device => device;

    public ENetDeviceEventArgs(IManagedENetInterface device)
    {
        this.device = device;
    }
}
