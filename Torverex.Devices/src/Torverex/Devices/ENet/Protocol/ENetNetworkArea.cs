/*
 * A network scope byte in which 0, the default, is All.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum ENetNetworkArea : byte
    {
        All = 0,
        Subnet = 1,
    }
}
