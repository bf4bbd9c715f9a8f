/*
 * Builds the device-type-8 command that sets a temporary colour temperature on the addressed gear.
 * The constructor takes no temperature value, so the command sends only the address byte and the
 * opcode.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>SetTemporaryColorTemperatureTc</c> (OpCode 32 - EXTCommand 231).
    /// </summary>
    internal class Std1Type8SetTemporaryColorTemperatureTc: DaliCommand
    {
        #region Constructors

        public Std1Type8SetTemporaryColorTemperatureTc(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.Command,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xE7 is 231, just below the step commands at 0xE8 and 0xE9.
            StdOpCode = 0xE7;      // std 32 = opcode 231
        }

        #endregion // Constructors
    }
}
