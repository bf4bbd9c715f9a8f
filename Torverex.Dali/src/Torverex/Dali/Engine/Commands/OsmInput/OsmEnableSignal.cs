using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// Command specific data of 0xC0 selects the command class and the command opcode is 39 enabling the global signal mode.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmEnableSignal : DaliCommand
    {
        /// <summary>
        /// This is device-wide, with no channel. It uses the same class byte 0xC0 as the other
        /// device commands.
        /// </summary>
        public OsmEnableSignal(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.SyrovioInput, QueryMode.Command, true, CommandPriority.Priority1, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            Data1 = 0xC0;
            // 0x27 is 39 in decimal, one below the disable signal value 0x28.
            Data0 = 0x27;
        }
    }
}
