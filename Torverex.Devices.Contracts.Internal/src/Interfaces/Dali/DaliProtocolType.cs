/*
 * Names the protocol a DALI line uses. None (0x00) means no protocol is selected.
 */
namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali
{
    public enum DaliProtocolType
    {
        None                    = 0x00,
        DaliStandard            = 0x01,
        SyrovioInput              = 0x02,
        DaliInput               = 0x03,
    }

}
