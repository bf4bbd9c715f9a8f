/*
 * Builds the standard command that stores DTR0 as the system-failure level of the gear chosen by
 * the caller. It uses the address byte from GetAddressByte and the fixed opcode 44.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI command <c>SETSYSTEMFAILURELEVELFROMDTR0</c> (OpCode 44).
    /// </summary>
    internal class Std1SetSystemFailureLevelFromDtr0: DaliCommand
    {
        #region Constructors

        public Std1SetSystemFailureLevelFromDtr0(DaliAddressType addressType, byte address)
            : base(
                Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
                QueryMode.Command,
                true,
                CommandPriority.Priority2,
                0,
                16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            StdOpCode = 44;
            // The failure level is whatever DTR0 holds, since this constructor takes no level
            // value; the flag marks that dependency, as in the other FromDtr0 commands.
            IsUsingDtr = true;
        }

        #endregion // Constructors
    }
}
