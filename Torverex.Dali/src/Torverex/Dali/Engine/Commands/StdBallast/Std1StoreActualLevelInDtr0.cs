/*
 * Builds the standard command that stores the gear's actual level into DTR0 for the chosen
 * address. The opcode is fixed at 33, and the command runs as a plain command rather than a query.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI command <c>STOREACTUALLEVELINDTR0</c> (OpCode 33).
    /// </summary>
    internal class Std1StoreActualLevelInDtr0: DaliCommand
    {
        #region Constructors

        public Std1StoreActualLevelInDtr0(DaliAddressType addressType, byte address)
            : base(
                Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
                QueryMode.Command,
                true,
                CommandPriority.Priority2,
                0,
                16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            StdOpCode = 33;
            // In this command the device writes DTR0 rather than reading it, yet it is flagged the
            // same way as the commands that read DTR0.
            IsUsingDtr = true;
        }

        #endregion // Constructors
    }
}
