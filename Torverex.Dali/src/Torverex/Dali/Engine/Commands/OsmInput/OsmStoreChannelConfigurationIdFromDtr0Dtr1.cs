/*
 * Builds a per-channel Command at Priority5 with third base argument true. OsmAddressCode holds
 * the target, Data1 is 197, and Data0 carries the channel byte from GetChannelByte.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmStoreChannelConfigurationIdFromDtr0Dtr1 : DaliCommand
    {
        public OsmStoreChannelConfigurationIdFromDtr0Dtr1(DaliAddressType addressType, byte address, byte channel) : base(DaliProtocolType.SyrovioInput, QueryMode.Command, true, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 197;
            Data0 = GetChannelByte(channel);
        }
    }
}
