/*
 * Contract pairing a CanHandle check with Handle, which processes a remote ENet device.
 */
using System.Threading;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Timer = System.Timers.Timer;

namespace A
{
    internal interface IRemoteDeviceHandler
    {
        bool CanHandle(RemoteENetDevice device);
        void Handle(RemoteENetDevice device);
    }
}
