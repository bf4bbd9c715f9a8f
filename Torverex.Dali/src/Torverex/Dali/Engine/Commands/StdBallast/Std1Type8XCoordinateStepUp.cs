using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Increases X-coordinate of the colour point of the gear without fade by one step in the Direction of greater redness
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1Type8XCoordinateStepUp : DaliCommand
    {
        /// <summary>
        /// This is a single-step X increase with no DTR. Priority Four matches the other colour
        /// step commands.
        /// </summary>
        public Std1Type8XCoordinateStepUp(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority4, 0, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0xE3 is one below the step-down opcode 0xE4. Note that the Y step commands
            // reverse this up/down order.
            this.StdOpCode = 0xE3;
        }
    }
}
