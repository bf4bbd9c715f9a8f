/*
 * Builds a Priority2 query with Data2 185 and Data1 255, so it takes a bare address instead of an
 * address type.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmVerifyShortAddress : DaliCommand
    {
        public OsmVerifyShortAddress(byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 24)
        {
            Data2 = 185;
            Data1 = 255;
            // The address byte lands in Data0 rather than OsmAddressCode. It is always encoded as
            // a Single address.
            Data0 = GetAddressByte(DaliAddressType.Single, address, true);
        }
    }
}
