/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 161, next to
 * OsmQueryEventHigh's 160. It keeps the base ResendQueryCountDown.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryEventLow : DaliCommand
    {
        public OsmQueryEventLow(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 161;
        }
    }
}
