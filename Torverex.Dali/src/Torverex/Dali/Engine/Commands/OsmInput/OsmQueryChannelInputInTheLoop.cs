using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// ISC Command specific data of C channel differs 0xCD which selects the command class; the command specific data value of the specific logical channel selects the command opcode 205 which is the DALI Channel Command Data 7 to query if the channel is in the own control loop.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmQueryChannelInputInTheLoop : DaliCommand
    {
        /// <summary>
        /// This is a per-channel query at priority Four. Data1 selects the loop check and Data0
        /// selects the channel.
        /// </summary>
        public OsmQueryChannelInputInTheLoop(DaliAddressType addressType, byte address, byte channel)
            : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            // 0xCD is 205 in decimal, two above the active mode query value 0xCB.
            Data1 = 0xCD;
            Data0 = this.GetChannelByte(channel);
        }
    }
}
