/*
 * Builds a per-channel SyrovioInput query: OsmAddressCode from the address type and address, Data1
 * 202, Data0 from GetChannelByte. Unlike the resolution query, it leaves ResendQueryCountDown
 * untouched.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryChannelState : DaliCommand
    {
        public OsmQueryChannelState(DaliAddressType addressType, byte address, byte channel) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 202;
            Data0 = GetChannelByte(channel);
        }
    }
}
