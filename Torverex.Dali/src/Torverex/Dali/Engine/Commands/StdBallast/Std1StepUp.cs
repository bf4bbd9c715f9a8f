/*
 * Builds the standard step-up command for one address type and address. It uses opcode 3, one
 * below step-down's 4.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI command <c>STEPUP</c> (OpCode 3).
    /// </summary>
    internal class Std1StepUp: DaliCommand
    {
        #region Constructors

        /// <summary>
        /// No DTR is involved: the third base argument is false and the constructor does not touch
        /// IsUsingDtr.
        /// </summary>
        public Std1StepUp(DaliAddressType addressType, byte address)
            : base(
                Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
                QueryMode.Command,
                false,
                CommandPriority.Priority2,
                0,
                16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            StdOpCode = 3;
        }

        #endregion // Constructors
    }
}
