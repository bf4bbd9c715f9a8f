/*
 * Builds the device-type-6 command that starts a system-power reference for the chosen address. It
 * is sent as a plain command at priority 5 and carries no data.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>ReferenceSystemPower</c> (OpCode 32 - EXTCommand 224).
    /// </summary>
    internal class Std1Type6ReferenceSystemPower: DaliCommand
{
        #region Constructors

        public Std1Type6ReferenceSystemPower(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.Command,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xE0 is 224, the lowest of the type-6 opcodes in this folder; the others run from
            // 0xE1 up to 0xFF.
            StdOpCode = 0xE0;      // std 32 = opcode 224
        }

        #endregion // Constructors
    }
}
