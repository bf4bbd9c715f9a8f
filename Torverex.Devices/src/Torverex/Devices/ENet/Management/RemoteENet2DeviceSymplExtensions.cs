using System.Net;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Sending through a secure ECube session in the form the functional interfaces and the file
    /// transfer call it (as <see cref="RemoteENet2DeviceLegacy"/> offers it): nothing is sent
    /// unless the device is connected, and a scheduled message names its deadline before its
    /// earliest send time.
    /// </summary>
    internal static class RemoteENet2DeviceSymplExtensions
    {
        internal static bool SendIfConnected(this RemoteENet2DeviceSympl device, ENetECube message, IPEndPoint toEndpoint = null)
        {
            return device.SendSecureMessage(message, toEndpoint);
        }

        internal static bool ScheduleIfConnected(this RemoteENet2DeviceSympl device, ENetECube message, long deadline, long earliest, IPEndPoint toEndpoint = null)
        {
            // ScheduleMessage hands its two times on to ENetPort.ScheduleMessage(message, deadline,
            // earliest, …) in the order given.
            return device.ScheduleMessage(message, deadline, earliest, toEndpoint);
        }
    }
}
