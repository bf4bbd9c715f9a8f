/*
 * Builds the device-type-8 command that sets a temporary RGB dim level on the addressed gear. It
 * passes false as the third base argument and sets no DTR flag.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>SetTemporaryRgbDimlevel</c> (OpCode 32 - EXTCommand 235).
    /// </summary>
    internal class Std1Type8SetTemporaryRgbDimlevel: DaliCommand
    {
        #region Constructors

        public Std1Type8SetTemporaryRgbDimlevel(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.Command,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xEB is 235, directly after the primary-N command's 0xEA; the two constructors
            // differ only in this byte.
            StdOpCode = 0xEB;      // std 32 = opcode 235
        }

        #endregion // Constructors
    }
}
