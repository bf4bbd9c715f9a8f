/*
 * Builds a device-level SyrovioInput query at Priority5 with Data1 192 and Data0 151. The target
 * goes into OsmAddressCode, and ResendQueryCountDown keeps its base value.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryVersionNumber : DaliCommand
    {
        public OsmQueryVersionNumber(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 151;
        }
    }
}
