/*
 * Builds a device-level Command at Priority2 with third base argument true, Data1 192 and Data0
 * 42. It is one above the start command's 41.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmStopQuiescentMode : DaliCommand
    {
        public OsmStopQuiescentMode(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.Command, true, CommandPriority.Priority2, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 42;
        }
    }
}
