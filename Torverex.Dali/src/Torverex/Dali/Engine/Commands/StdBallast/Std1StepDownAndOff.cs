/*
 * Builds the standard step-down-and-off command for the caller's address. It uses opcode 7, three
 * above the plain step-down's 4, with the same base arguments.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI command <c>STEPDOWNANDOFF</c> (OpCode 7).
    /// </summary>
    internal class Std1StepDownAndOff: DaliCommand
    {
        #region Constructors

        /// <summary>
        /// The third base argument is false and IsUsingDtr is left unset, because the command takes
        /// no data.
        /// </summary>
        public Std1StepDownAndOff(DaliAddressType addressType, byte address)
            : base(
                Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
                QueryMode.Command,
                false,
                CommandPriority.Priority2,
                0,
                16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            StdOpCode = 7;
        }

        #endregion // Constructors
    }
}
