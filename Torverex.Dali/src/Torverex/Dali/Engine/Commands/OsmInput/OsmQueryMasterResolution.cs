/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 155. It takes no channel, so
 * only the address type and address shape the frame.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryMasterResolution : DaliCommand
    {
        public OsmQueryMasterResolution(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 155;
        }
    }
}
