/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 157. It is identical to the
 * DTR0 and DTR1 queries apart from that Data0 value.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryContentDtr2 : DaliCommand
    {
        public OsmQueryContentDtr2(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 157;
            ResendQueryCountDown = 1;
        }
    }
}
