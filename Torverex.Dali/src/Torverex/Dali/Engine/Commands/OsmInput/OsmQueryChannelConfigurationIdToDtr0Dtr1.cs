using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// ISC Command specific data of C channel differs 0xC6 which selects the command class; the command specific data value of the specific logical channel selects the command opcode 198 which is the DALI Channel Command Data 1 to query the unique configuration identity of the logical channel.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmQueryChannelConfigurationIdToDtr0Dtr1 : DaliCommand
    {
        /// <summary>
        /// The configuration identity is spread across DTR0 and DTR1, so both must be read after
        /// the reply.
        /// </summary>
        public OsmQueryChannelConfigurationIdToDtr0Dtr1(DaliAddressType addressType, byte address, byte channel)
            : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            // 0xC6 is 198 in decimal, one below the plug and play query value 0xC7.
            Data1 = 0xC6;
            Data0 = this.GetChannelByte(channel);
        }
    }
}
