using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// DALI Channel Command 1 - Enables the signal mode of the logical channel to be active
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmEnableChannelSignalMode : DaliCommand
    {
        /// <summary>
        /// This is the enable counterpart of OsmDisableChannelSignalMode, with the same base
        /// parameters and layout. Only Data1 differs.
        /// </summary>
        public OsmEnableChannelSignalMode(DaliAddressType addressType, byte address, byte channel)
                : base(DaliProtocolType.SyrovioInput, QueryMode.Command, true, CommandPriority.Priority1, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            // Data1 0xD0 enables channel signal mode; 0xD1 disables it.
            Data1 = 0xD0;
            Data0 = this.GetChannelByte(channel);
        }
    }
}
