/*
 * Builds the device-type-8 command that sets a temporary RGBWAF control for one address type and
 * address. It is sent as a plain command at priority 5.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>SetTemporaryRgbwafControl</c> (OpCode 32 - EXTCommand 237).
    /// </summary>
    internal class Std1Type8SetTemporaryRgbwafControl: DaliCommand
    {
        #region Constructors

        public Std1Type8SetTemporaryRgbwafControl(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.Command,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xED is 237; Std1Type6QueryGearType sends the same byte but as a query expecting an
            // answer.
            StdOpCode = 0xED;      // std 32 = opcode 237
        }

        #endregion // Constructors
    }
}
