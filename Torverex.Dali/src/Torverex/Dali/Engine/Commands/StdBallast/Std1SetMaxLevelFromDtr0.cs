/*
 * Builds the standard command that copies DTR0 into the maximum level of the addressed gear. The
 * address byte comes from the caller's type and address, and the opcode is fixed at 42.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI command <c>SETMAXLEVELFROMDTR0</c> (OpCode 42).
    /// </summary>
    internal class Std1SetMaxLevelFromDtr0: DaliCommand
    {
        #region Constructors

        public Std1SetMaxLevelFromDtr0(DaliAddressType addressType, byte address)
            : base(
                Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
                QueryMode.Command,
                true,
                CommandPriority.Priority2,
                0,
                16)
        {
            // Like the other DTR0 setters, this one passes true as the third base argument and
            // sets IsUsingDtr below.
            StdAddressCode = GetAddressByte(addressType, address, true);
            StdOpCode = 42;
            IsUsingDtr = true;
        }

        #endregion // Constructors
    }
}
