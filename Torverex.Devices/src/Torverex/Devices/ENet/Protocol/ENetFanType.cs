/*
 * A fan type byte in which 0, the default, means None.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum ENetFanType : byte
    {
        None = 0,
        Std = 1,
    }
}
