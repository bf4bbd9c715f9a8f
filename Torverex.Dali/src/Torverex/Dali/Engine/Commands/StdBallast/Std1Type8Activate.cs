/*
 * Builds the device-type-8 Activate command for the caller's address type and address. It is sent
 * as a plain command at priority 5, with false as the third base argument.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>Activate</c> (OpCode 32 - EXTCommand 226).
    /// </summary>
    internal class Std1Type8Activate: DaliCommand
    {
        #region Constructors

        public Std1Type8Activate(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.Command,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xE2 equals 226, the same byte that Std1Type6DisableCurrentProtector uses; the class
            // chosen is the only thing that separates them.
            StdOpCode = 0xE2;      // std 32 = opcode 226
        }

        #endregion // Constructors
    }
}
