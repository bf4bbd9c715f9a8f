using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>SelectDimmingCurve</c> (OpCode 32 - EXTCommand 227).
    /// </summary>
    internal class Std1Type6SelectDimmingCurve: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6SelectDimmingCurve"/> class.
        /// </summary>
        public Std1Type6SelectDimmingCurve(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.Command,
            true,
            CommandPriority.Priority5,
            0,
            16)
        {
            // The base gets true here, the only Type-6 command in these files that does so.
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Extended number 227 in hex; IsUsingDtr is not set, unlike the standard DTR0
            // commands.
            StdOpCode = 0xE3;      // std 32 = opcode 227
        }

        #endregion // Constructors
    }
}
