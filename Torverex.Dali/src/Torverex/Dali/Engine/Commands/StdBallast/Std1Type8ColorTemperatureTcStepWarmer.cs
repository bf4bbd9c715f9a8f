/*
 * Builds the device-type-8 command that steps the colour temperature warmer on the addressed gear.
 * It is sent as a plain command at priority 5.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>ColorTemperatureTcStepWarmer</c> (OpCode 32 - EXTCommand 233).
    /// </summary>
    internal class Std1Type8ColorTemperatureTcStepWarmer: DaliCommand
    {
        #region Constructors

        public Std1Type8ColorTemperatureTcStepWarmer(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.Command,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xE9 is 233, directly after the cooler step's 0xE8 (232); the two constructors are
            // otherwise identical.
            StdOpCode = 0xE9;      // std 32 = opcode 233
        }

        #endregion // Constructors
    }
}
