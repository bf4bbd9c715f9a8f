using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Decreases Y-coordinate of the colour point of the gear without fade by one step in the Direction of greater greenness
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1Type8YCoordinateStepDown : DaliCommand
    {
        /// <summary>
        /// This is a single-step Y decrease. No DTR is used, and each frame changes the coordinate
        /// by exactly one step.
        /// </summary>
        public Std1Type8YCoordinateStepDown(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority4, 0, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0xE6 is the step-down for Y. It is above its step-up partner 0xE5, the
            // reverse of the X pair.
            this.StdOpCode = 0xE6;
        }
    }
}
