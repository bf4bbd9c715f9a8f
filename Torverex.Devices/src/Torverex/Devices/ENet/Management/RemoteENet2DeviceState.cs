/*
 * Connection states of a remote ENet2 device, implicitly numbered from 0 (Disconnected) to 3
 * (Connected).
 */
namespace Torverex.Devices.ENet.Management
{
    public enum RemoteENet2DeviceState
    {
        Disconnected,
        Connecting,
        WaitChallenge,
        Connected,
    }
}
