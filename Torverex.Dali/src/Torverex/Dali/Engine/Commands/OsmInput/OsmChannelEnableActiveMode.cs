using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// DALI Channel DtrData Command 1 - Enables the logical channel to be active
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmChannelEnableActiveMode : DaliCommand
    {
        /// <summary>
        /// This is the enable counterpart of OsmChannelDisableActiveMode, with the same frame
        /// layout and base parameters. Only Data1 differs.
        /// </summary>
        public OsmChannelEnableActiveMode(DaliAddressType addressType, byte address, byte channel)
                 : base(DaliProtocolType.SyrovioInput, QueryMode.Command, false, CommandPriority.Priority1, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            // Data1 0xCE enables the channel; 0xCF disables it.
            Data1 = 0xCE;
            Data0 = this.GetChannelByte(channel);
        }
    }
}
