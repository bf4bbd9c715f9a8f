using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// ISC Command specific data of C channel differs 0xC1 which selects the command class, and the command specific data value of the specific logical channel in the Data0, selects the command opcode 193 which is the DALI Channel Command Data 0 for the channel high value.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmQueryChannelInputValueHigh : DaliCommand
    {
        /// <summary>
        /// This returns the high part of the channel input. Pair it with the 0xC2 query to get the
        /// full value.
        /// </summary>
        public OsmQueryChannelInputValueHigh(DaliAddressType addressType, byte address, byte channel)
                : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            // 0xC1 is 193 in decimal, one below the low value query 0xC2.
            Data1 = 0xC1;
            Data0 = this.GetChannelByte(channel);
        }
    }
}
