/*
 * Builds the standard command that sets the short address from DTR0 for the addressed gear. Its
 * opcode is 128, which is 0x80 or 1000 0000 in binary and the only opcode above 127 among the DTR0
 * setters.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI command <c>SETSHORTADDRESSFROMDTR0</c> (OpCode 128).
    /// </summary>
    internal class Std1SetShortAddressFromDtr0: DaliCommand
    {
        #region Constructors

        public Std1SetShortAddressFromDtr0(DaliAddressType addressType, byte address)
            : base(
                Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
                QueryMode.Command,
                true,
                CommandPriority.Priority2,
                0,
                16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            StdOpCode = 128;
            // The new short address is not a constructor argument here; it comes from DTR0, which
            // is why the command is flagged as DTR-dependent.
            IsUsingDtr = true;
        }

        #endregion // Constructors
    }
}
