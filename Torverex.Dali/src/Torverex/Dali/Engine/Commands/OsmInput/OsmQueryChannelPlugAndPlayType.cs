using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// ISC Command specific data of C channel differs 0xC7 which selects the command class, and the command specific data value of the specific logical channel in the Data0 selects the command opcode 199 which is the DALI Channel Command Data 1  to query if the channel is configured for plug and play data transfer to system controller, controller, control device, or control gear.  It relates to trans port of the logical channel configuration when using plug and play for quick installation.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmQueryChannelPlugAndPlayType : DaliCommand
    {
        /// <summary>
        /// This has the same base parameters as the other channel queries, but it is the only one
        /// that sets a resend countdown.
        /// </summary>
        public OsmQueryChannelPlugAndPlayType(DaliAddressType addressType, byte address, byte channel)
             : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            Data1 = 0xC7;
            Data0 = this.GetChannelByte(channel);
            // The countdown is set to 1 here and nowhere else in these commands. Any retry
            // behaviour this gives applies only to this query.
            ResendQueryCountDown = 1;
        }
    }
}
