/*
 * On is 0 and Off is 1, so default(SymplDaliBusPower) means the bus power is on.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum SymplDaliBusPower
    {
        On = 0x00000000,
        Off = 0x00000001
    }
}
