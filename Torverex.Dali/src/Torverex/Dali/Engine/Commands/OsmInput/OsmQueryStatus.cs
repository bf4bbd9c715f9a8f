/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 144. It is sent at Priority2
 * rather than the Priority5 most device queries here use.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryStatus : DaliCommand
    {
        public OsmQueryStatus(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 144;
        }
    }
}
