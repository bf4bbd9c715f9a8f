using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// ISC Command specific data of 0xC0 selects the command class and the command opcode is 40 disabling the global signal mode.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmDisableSignal : DaliCommand
    {
        /// <summary>
        /// This is device-wide, so no channel byte is used. Data1 0xC0 selects the class and Data0
        /// selects the signal opcode.
        /// </summary>
        public OsmDisableSignal(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.SyrovioInput, QueryMode.Command, true, CommandPriority.Priority1, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            Data1 = 0xC0;
            // 0x28 is 40 in decimal and sits one above the enable signal value 0x27.
            Data0 = 0x28;
        }
    }
}
