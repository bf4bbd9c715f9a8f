/*
 * Contiguous codes from 0x0001 to 0x000B, with None at 0. The three Loose variants take the top
 * three codes.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum MessageLayer2Connection : ushort
    {
        None = 0x0000,
        Connect = 0x0001,
        Reply = 0x0002,
        Refresh = 0x0003,
        Disconnect = 0x0004,
        Challenge = 0x0005,
        Response = 0x0006,
        Blink = 0x0007,
        Select = 0x0008,
        LooseConnect = 0x0009,
        LooseDisconnect = 0x000a,
        LooseReply = 0x000b
    }
}
