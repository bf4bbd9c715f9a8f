/*
 * Builds the standard command that sets the fade time from DTR0 for one addressed gear. It
 * combines the address byte from GetAddressByte with the fixed opcode 46, one below the fade-rate
 * command's 47.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI command <c>SETFADETIMEFROMDTR0</c> (OpCode 46).
    /// </summary>
    internal class Std1SetFadeTimeFromDtr0: DaliCommand
    {
        #region Constructors

        public Std1SetFadeTimeFromDtr0(DaliAddressType addressType, byte address)
            : base(
                Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
                QueryMode.Command,
                true,
                CommandPriority.Priority2,
                0,
                16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            StdOpCode = 46;
            // Flagged as DTR-dependent, because DTR0 is not carried by this command and the
            // constructor takes no value for it.
            IsUsingDtr = true;
        }

        #endregion // Constructors
    }
}
