using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Decreases X-coordinate of the colour point of the gear without fade by one step in the Direction of greater blueness
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1Type8XCoordinateStepDown : DaliCommand
    {
        /// <summary>
        /// This is a single-step command with no DTR use. Each frame moves X by one step, so a
        /// larger change needs repeated sends.
        /// </summary>
        public Std1Type8XCoordinateStepDown(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority4, 0, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0xE4 is the step-down partner of 0xE3. The Y pair uses 0xE6 for down and 0xE5
            // for up, the reverse order.
            this.StdOpCode = 0xE4;
        }
    }
}
