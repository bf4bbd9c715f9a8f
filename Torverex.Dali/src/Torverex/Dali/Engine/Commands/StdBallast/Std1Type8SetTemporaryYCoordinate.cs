using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Set Y-coordinate to value PageAddress from DTR0 and DTR1
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1Type8SetTemporaryYCoordinate : DaliCommand
    {
        /// <summary>
        /// This is the Y counterpart of the temporary X command. It takes the same DTR0 and DTR1
        /// precondition, and uses the same priority and frame size.
        /// </summary>
        public Std1Type8SetTemporaryYCoordinate(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority4, 0, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0xE1 sits one above the X coordinate opcode 0xE0.
            this.StdOpCode = 0xE1;
        }
    }
}
