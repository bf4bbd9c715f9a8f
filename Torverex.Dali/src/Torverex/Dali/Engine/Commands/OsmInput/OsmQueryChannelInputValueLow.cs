using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// ISC Command specific data of C channel differs 0xC2 which selects the command class; the command specific data value of the specific logical channel selects the command opcode 194 which is the DALI Channel Command Data 0 for the channel low value.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmQueryChannelInputValueLow : DaliCommand
    {
        /// <summary>
        /// This is the low half of the input value. Query the high half with 0xC1 as well to get
        /// the full reading.
        /// </summary>
        public OsmQueryChannelInputValueLow(DaliAddressType addressType, byte address, byte channel)
            : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            // 0xC2 is 194 in decimal, one above the high value query 0xC1.
            Data1 = 0xC2;
            Data0 = this.GetChannelByte(channel);
        }
    }
}
