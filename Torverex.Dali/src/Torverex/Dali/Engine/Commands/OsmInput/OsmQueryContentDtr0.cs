/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 152. Its DTR1 and DTR2
 * siblings use 156 and 157 and are otherwise identical, including a ResendQueryCountDown of 1.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryContentDtr0 : DaliCommand
    {
        public OsmQueryContentDtr0(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 152;
            ResendQueryCountDown = 1;
        }
    }
}
