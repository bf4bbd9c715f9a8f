using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// Sets a value in DTR and queries the display of a channel on address Byte 2.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmQueryChannelDisplayValue : DaliCommand
    {
        /// <summary>
        /// This is a per-channel query with a reply. It has the same layout and priority as the
        /// other channel queries.
        /// </summary>
        public OsmQueryChannelDisplayValue(DaliAddressType addressType, byte address, byte channel)
          : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            // Data1 0xC4 selects the display value query for the channel in Data0.
            Data1 = 0xC4;
            Data0 = this.GetChannelByte(channel);
        }
    }
}
