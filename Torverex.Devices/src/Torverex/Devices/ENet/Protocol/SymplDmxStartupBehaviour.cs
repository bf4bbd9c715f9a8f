/*
 * Four startup choices from 0 to 3. Unlike the offline set, there is no HoldLastFrame.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum SymplDmxStartupBehaviour
    {
        HighImpedance = 0x00000000,
        SendMark = 0x00000001,
        ShowContent1 = 0x00000002,
        ShowContent2 = 0x00000003
    }
}
