/*
 * Builds a device-level Command at Priority2 with third base argument true, Data1 192 and Data0
 * 41. OsmStopQuiescentMode differs only by using 42.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmStartQuiescentMode : DaliCommand
    {
        public OsmStartQuiescentMode(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.Command, true, CommandPriority.Priority2, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 41;
        }
    }
}
