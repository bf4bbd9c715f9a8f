/*
 * A byte-sized runlevel with two values, where 0x00 is Bootloader.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum ENetDeviceInfoButlerXtRunlevel : byte
    {
        Bootloader = 0x00,
        Application = 0x01
    }
}
