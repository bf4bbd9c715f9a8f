/*
 * A password encoding byte in which 0, the default, is None.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum ENetPasswordType : byte
    {
        None = 0,
        PlainANSI = 1,
        PlainUnicode = 2
    }
}
