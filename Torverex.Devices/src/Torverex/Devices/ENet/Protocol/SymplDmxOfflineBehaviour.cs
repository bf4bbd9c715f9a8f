/*
 * Five offline choices from 0 to 4. HighImpedance is 0 and is the default.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum SymplDmxOfflineBehaviour
    {
        HighImpedance = 0x00000000,
        SendMark = 0x00000001,
        HoldLastFrame = 0x00000002,
        ShowContent1 = 0x00000003,
        ShowContent2 = 0x00000004
    }
}
