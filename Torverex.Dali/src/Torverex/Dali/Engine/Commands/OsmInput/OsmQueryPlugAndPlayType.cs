/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 153, and sets
 * ResendQueryCountDown to 1. It follows the same pattern as the configuration feature queries.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryPlugAndPlayType : DaliCommand
    {
        public OsmQueryPlugAndPlayType(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 153;
            ResendQueryCountDown = 1;
        }
    }
}
