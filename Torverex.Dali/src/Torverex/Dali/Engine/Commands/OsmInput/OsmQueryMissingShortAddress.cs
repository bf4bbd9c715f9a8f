/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 150.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryMissingShortAddress : DaliCommand
    {
        public OsmQueryMissingShortAddress(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 150;
            // Explicitly zero, unlike the sibling queries that either set 1 or leave the base
            // value.
            ResendQueryCountDown = 0;
        }
    }
}
