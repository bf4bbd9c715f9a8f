/*
 * Builds the standard command that sets the fade rate from DTR0 for the gear picked by the
 * caller's address type and address. It pairs the computed address byte with the fixed opcode 47.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI command <c>SETFADERATEFROMDTR0</c> (OpCode 47).
    /// </summary>
    internal class Std1SetFadeRateFromDtr0: DaliCommand
    {
        #region Constructors

        public Std1SetFadeRateFromDtr0(DaliAddressType addressType, byte address)
            : base(
                Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
                QueryMode.Command,
                true,
                CommandPriority.Priority2,
                0,
                16)
        {
            // The third argument to GetAddressByte is true in every addressed command in this
            // folder.
            StdAddressCode = GetAddressByte(addressType, address, true);
            StdOpCode = 47;
            // Marks the command as DTR-dependent; the constructor takes no DTR value, so DTR0 has
            // to be loaded by a separate command.
            IsUsingDtr = true;
        }

        #endregion // Constructors
    }
}
