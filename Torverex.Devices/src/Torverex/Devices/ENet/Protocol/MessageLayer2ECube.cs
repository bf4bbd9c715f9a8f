/*
 * Contiguous codes from 0x0001 (Message) to 0x000D (Sensor), with None at 0.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum MessageLayer2ECube : ushort
    {
        None = 0x0000,
        Message = 0x0001,
        Connection = 0x0002,
        Filetransfer = 0x0003,
        Dmx = 0x0004,
        Dali = 0x0005,
        Ebus = 0x0006,
        Serial = 0x0007,
        Analogio = 0x0008,
        Digitalio = 0x0009,
        Display = 0x000a,
        Key = 0x000b,
        Command = 0x000c,
        Sensor = 0x000d
    }
}
