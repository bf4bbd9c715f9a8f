/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 148, the lowest Data0 among
 * these 192-prefixed queries. ResendQueryCountDown stays at the base value.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryQuiescentModeEnabled : DaliCommand
    {
        public OsmQueryQuiescentModeEnabled(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 148;
        }
    }
}
