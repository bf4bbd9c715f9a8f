/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 160. It pairs with
 * OsmQueryEventLow at 161, and neither sets ResendQueryCountDown.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryEventHigh : DaliCommand
    {
        public OsmQueryEventHigh(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 160;
        }
    }
}
