/*
 * Builds a device-level SyrovioInput query that takes no channel argument. The target goes into
 * OsmAddressCode, and the fixed pair Data1 192, Data0 154 selects the query.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryChannelSize : DaliCommand
    {
        public OsmQueryChannelSize(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 154;
        }
    }
}
