/*
 * Uses the names of SymplDmxStartupBehaviour without HighImpedance, so each value is one lower.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum SymplProDmxStartupBehaviour
    {
        SendMark = 0x00000000,
        ShowContent1 = 0x00000001,
        ShowContent2 = 0x00000002
    }
}
