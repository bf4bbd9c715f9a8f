/*
 * Builds the standard step-down command for one address type and address. It uses the fixed opcode
 * 4, priority 2 and plain command mode.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI command <c>STEPDOWN</c> (OpCode 4).
    /// </summary>
    internal class Std1StepDown: DaliCommand
    {
        #region Constructors

        /// <summary>
        /// Unlike the DTR0 setters, this command passes false as the third base argument and never
        /// sets IsUsingDtr.
        /// </summary>
        public Std1StepDown(DaliAddressType addressType, byte address)
            : base(
                Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
                QueryMode.Command,
                false,
                CommandPriority.Priority2,
                0,
                16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            StdOpCode = 4;
        }

        #endregion // Constructors
    }
}
