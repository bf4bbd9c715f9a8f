using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// DALI Channel DtrData Command 2 specifies the logical channel operation; • the command specific data value of C.Type/Channel, stored in DTR0, with specified channel
    /// DALI Channel Command 1
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmChannelDisableActiveMode : DaliCommand
    {
        /// <summary>
        /// Osm frames are 24 bits. The device address goes in its own field, Data1 holds the
        /// command and Data0 holds the channel.
        /// </summary>
        public OsmChannelDisableActiveMode(DaliAddressType addressType, byte address, byte channel)
            : base(DaliProtocolType.SyrovioInput, QueryMode.Command, false, CommandPriority.Priority1, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            // 0xCF is one above the enable value 0xCE. Swapping them reverses the effect of the
            // command.
            Data1 = 0xCF;
            // The channel byte is built by GetChannelByte, so the raw channel value is never sent
            // unconverted.
            Data0 = this.GetChannelByte(channel);
        }
    }
}
