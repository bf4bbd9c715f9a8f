/*
 * Builds a per-channel SyrovioInput query sent at Priority5. OsmAddressCode comes from
 * GetAddressByte with its last argument true, Data1 is fixed at 204, and Data0 holds the channel
 * byte.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryChannelSignalMode : DaliCommand
    {
        public OsmQueryChannelSignalMode(DaliAddressType addressType, byte address, byte channel) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 204;
            Data0 = GetChannelByte(channel);
        }
    }
}
