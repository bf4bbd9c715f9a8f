/*
 * Builds the standard command that sets the power-on level from DTR0 for one address type and
 * address. It combines the address byte with the fixed opcode 45, and it carries no level value of
 * its own.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI command <c>SETPOWERONLEVELFROMDTR0</c> (OpCode 45).
    /// </summary>
    internal class Std1SetPowerOnLevelFromDtr0: DaliCommand
    {
        #region Constructors

        public Std1SetPowerOnLevelFromDtr0(DaliAddressType addressType, byte address)
            : base(
                Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
                QueryMode.Command,
                true,
                CommandPriority.Priority2,
                0,
                16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            StdOpCode = 45;
            // Flags the command as DTR-dependent, so DTR0 has to be loaded by a separate command;
            // this matches the other FromDtr0 commands in this folder.
            IsUsingDtr = true;
        }

        #endregion // Constructors
    }
}
