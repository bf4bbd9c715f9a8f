/*
 * A routing mode byte numbered from 0 (None) to 4 (Anycast).
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum ENetRoutingMode : byte
    {
        None = 0,
        Unicast = 1,
        Broadcast = 2,
        Multicast = 3,
        Anycast = 4
    }
}
