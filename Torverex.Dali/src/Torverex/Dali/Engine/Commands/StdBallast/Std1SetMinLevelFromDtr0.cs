/*
 * Builds the standard command that sets the minimum level from DTR0 for the chosen address. It
 * uses the fixed opcode 43, one above the maximum-level command's 42.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI command <c>SETMINLEVELFROMDTR0</c> (OpCode 43).
    /// </summary>
    internal class Std1SetMinLevelFromDtr0: DaliCommand
    {
        #region Constructors

        public Std1SetMinLevelFromDtr0(DaliAddressType addressType, byte address)
            : base(
                Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
                QueryMode.Command,
                true,
                CommandPriority.Priority2,
                0,
                16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            StdOpCode = 43;
            // Marks DTR use; the level itself is whatever DTR0 holds when the device runs the
            // command, since no level is passed here.
            IsUsingDtr = true;
        }

        #endregion // Constructors
    }
}
