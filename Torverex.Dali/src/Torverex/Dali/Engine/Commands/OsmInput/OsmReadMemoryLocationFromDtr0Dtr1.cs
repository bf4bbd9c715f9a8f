/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 197. The address type and
 * address go through GetAddressByte into OsmAddressCode, and ResendQueryCountDown is left
 * unchanged.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmReadMemoryLocationFromDtr0Dtr1 : DaliCommand
    {
        public OsmReadMemoryLocationFromDtr0Dtr1(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 197;
        }
    }
}
