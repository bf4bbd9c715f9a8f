/*
 * Contiguous ushort codes from 0x00 (None) to 0x0D (Dim). The mixed hex spellings, such as 0xb and
 * 0xC, are plain numbers.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum MessageLayer1ENet : ushort
    {
        None = 0x00,
        Deviceinfo = 0x01,
        Connection = 0x02,
        Setup = 0x03,
        Dmx = 0x04,
        Econnect = 0x05,
        Event = 0x06,
        Stream = 0x07,
        Command = 0x08,
        DiscoveryService = 0x09,
        Dali = 0x0a,
        Ecube = 0xb,
        Sympholight = 0xC,
        Dim = 0x0d
    }
}
