using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// ISC Command specific data of C channel differs 0xCB which selects the command class; the command specific data value of the specific logical channel in the Data0, selects the command opcode 203 to query if the channel is an active channel or inactive channel.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmQueryChannelActiveMode : DaliCommand
    {
        /// <summary>
        /// This is a per-channel query with a reply at priority Four. The layout matches the enable
        /// and disable commands it reports on.
        /// </summary>
        public OsmQueryChannelActiveMode(DaliAddressType addressType, byte address, byte channel)
                 : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            // 0xCB is 203 in decimal. The channel byte in Data0 selects which logical channel
            // answers.
            Data1 = 0xCB;
            Data0 = this.GetChannelByte(channel);
        }
    }
}
