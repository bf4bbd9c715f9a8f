/*
 * Byte-sized addressing modes numbered from 0, so None is the default.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum ENetAddressingMode : byte
    {
        None = 0,
        Static = 1,
        Dhcp = 2
    }
}
