/*
 * Drops HighImpedance, so each name sits one lower than in SymplDmxOfflineBehaviour. A numeric
 * cast between the two shifts the meaning.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum SymplProDmxOfflineBehaviour
    {
        SendMark = 0x00000000,
        HoldLastFrame = 0x00000001,
        ShowContent1 = 0x00000002,
        ShowContent2 = 0x00000003
    }
}
