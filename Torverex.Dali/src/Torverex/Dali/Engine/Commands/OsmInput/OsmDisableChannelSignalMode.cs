using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// DALI Channel Command 2 - Disables the signal mode of the logical channel to be active
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmDisableChannelSignalMode : DaliCommand
    {
        /// <summary>
        /// The third base argument is true here, but false for the channel active mode commands,
        /// even though the frame layout is the same.
        /// </summary>
        public OsmDisableChannelSignalMode(DaliAddressType addressType, byte address, byte channel)
                : base(DaliProtocolType.SyrovioInput, QueryMode.Command, true, CommandPriority.Priority1, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            // 0xD1 is one above the enable signal value 0xD0. The two must stay paired.
            Data1 = 0xD1;
            Data0 = this.GetChannelByte(channel);
        }
    }
}
