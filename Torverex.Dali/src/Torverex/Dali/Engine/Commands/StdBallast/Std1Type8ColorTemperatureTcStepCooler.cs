/*
 * Builds the device-type-8 command that steps the colour temperature cooler on the chosen gear. It
 * is a plain command at priority 5 and takes no step size.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>ColorTemperatureTcStepCooler</c> (OpCode 32 - EXTCommand 232).
    /// </summary>
    internal class Std1Type8ColorTemperatureTcStepCooler: DaliCommand
    {
        #region Constructors

        public Std1Type8ColorTemperatureTcStepCooler(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.Command,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xE8 is 232, one below the warmer step's 0xE9 (233), so swapping the two opcodes
            // would reverse the direction.
            StdOpCode = 0xE8;      // std 32 = opcode 232
        }

        #endregion // Constructors
    }
}
