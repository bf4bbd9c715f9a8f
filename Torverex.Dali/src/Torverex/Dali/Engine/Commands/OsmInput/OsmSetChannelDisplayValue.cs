/*
 * Builds a per-channel SyrovioInput Command at Priority5 with third base argument false.
 * OsmAddressCode holds the target, Data1 is 195, and Data0 comes from GetChannelByte.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmSetChannelDisplayValue : DaliCommand
    {
        public OsmSetChannelDisplayValue(DaliAddressType addressType, byte address, byte channel) : base(DaliProtocolType.SyrovioInput, QueryMode.Command, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 195;
            Data0 = GetChannelByte(channel);
        }
    }
}
