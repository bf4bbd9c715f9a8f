using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// The control gear should react in an easily and clearly identifiable way (e.g. let lamp fade, flash or beep ..) when receiving this command
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std2IdentifyDevice : DaliCommand
    {
        /// <summary>
        /// The third base argument is true here, unlike most plain commands. The fifth argument is
        /// 1, as for the other Std2 commands.
        /// </summary>
        public Std2IdentifyDevice(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority3, 1, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0x25 goes to the address built above, and that address may also be a group or
            // broadcast.
            this.StdOpCode = 0x25;
        }
    }
}
