using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryFailureStatus</c> (OpCode 32 - EXTCommand 241).
    /// </summary>
    internal class Std1Type6QueryFailureStatus: DaliCommand
{
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryFailureStatus"/> class.
        /// </summary>
        public Std1Type6QueryFailureStatus(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.QueryWithExceptAnswer,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            // Same address encoding as the other Type-6 queries.
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Extended number 241 in hex; the answer arrives through the query mode set in the
            // base.
            StdOpCode = 0xF1;      // std 32 = opcode 241
        }

        #endregion // Constructors
    }
}
