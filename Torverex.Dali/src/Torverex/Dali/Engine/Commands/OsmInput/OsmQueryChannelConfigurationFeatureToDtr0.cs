using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// ISC Command specific data of C channel differs 0xC9 which selects the command class, and the command specific data value of the specific logical channel in the Data0, selects the command opcode 201 which is the DALI Channel Command Data 2 to query the configuration features of the logical channel, starting at bit0. //* if Bit0 = 1 logical channel input sum is inverted because of configuration//* if Bit1 = 1 logical channel is for homogenous luminance in combination with a channel of colour type//* if Bit2 = 1 logical channel is for temperature in combination with a channel of colour type//* if Bit3 = 1 logical channel is in hold to non last active state configuration from power off //* if Bit4 = 1 logical channel is in absolute input value configuration.//* if Bit5 = 1 the input is a non absolute level other than motion.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmQueryChannelConfigurationFeatureToDtr0 : DaliCommand
    {
        /// <summary>
        /// Per the summary, the reply is a bit field: bit 0 means inverted input, and bits up to 5
        /// mean other configuration features. Decode it bit by bit.
        /// </summary>
        public OsmQueryChannelConfigurationFeatureToDtr0(DaliAddressType addressType, byte address, byte channel)
            : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            // 0xC9 is 201 in decimal. Do not confuse it with the 0xC6 and 0xC7 channel queries
            // that share this layout.
            Data1 = 0xC9;
            Data0 = this.GetChannelByte(channel);
        }
    }
}
