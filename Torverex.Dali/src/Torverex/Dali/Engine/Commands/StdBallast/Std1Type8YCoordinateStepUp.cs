using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Increases Y-coordinate of the colour point of the gear without fade by one step in the Direction of greater yellow
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1Type8YCoordinateStepUp : DaliCommand
    {
        /// <summary>
        /// This is a single-step Y increase with no DTR. The frame layout matches the other Type 8
        /// step commands.
        /// </summary>
        public Std1Type8YCoordinateStepUp(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority4, 0, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0xE5 is one below the Y step-down opcode 0xE6.
            this.StdOpCode = 0xE5;
        }
    }
}
