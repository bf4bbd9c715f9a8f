/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 156. It is identical to the
 * DTR0 and DTR2 queries apart from that Data0 value.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryContentDtr1 : DaliCommand
    {
        public OsmQueryContentDtr1(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 156;
            ResendQueryCountDown = 1;
        }
    }
}
