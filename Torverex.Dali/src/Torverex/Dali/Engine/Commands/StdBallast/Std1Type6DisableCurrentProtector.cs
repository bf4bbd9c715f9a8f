/*
 * Builds the device-type-6 command that disables the current protector on the addressed gear.
 * Unlike the standard commands, which use priority 2, it is queued at priority 5.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>DisableCurrentProtector</c> (OpCode 32 - EXTCommand 226).
    /// </summary>
    internal class Std1Type6DisableCurrentProtector: DaliCommand
    {
        #region Constructors

        public Std1Type6DisableCurrentProtector(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.Command,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xE2 is 226 decimal; Std1Type8Activate sets the same byte, and nothing in this class
            // tells the two commands apart.
            StdOpCode = 0xE2;   // std 32 = opcode 226
        }

        #endregion // Constructors
    }
}
