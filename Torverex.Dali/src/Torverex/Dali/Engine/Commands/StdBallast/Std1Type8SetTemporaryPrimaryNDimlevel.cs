/*
 * Builds the device-type-8 command that sets a temporary primary-N dim level for the chosen
 * address. It is a plain command at priority 5 and has no level or channel argument.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>SetTemporaryPrimaryNDimlevel</c> (OpCode 32 - EXTCommand 234).
    /// </summary>
    internal class Std1Type8SetTemporaryPrimaryNDimlevel: DaliCommand
    {
        #region Constructors

        public Std1Type8SetTemporaryPrimaryNDimlevel(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.Command,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xEA is 234, one below the RGB dim-level command's 0xEB (235).
            StdOpCode = 0xEA;      // std 32 = opcode 234
        }

        #endregion // Constructors
    }
}
