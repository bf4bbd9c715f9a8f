using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryCurrentProtectorActive</c> (OpCode 32 - EXTCommand 246).
    /// </summary>
    internal class Std1Type6QueryCurrentProtectorActive: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryCurrentProtectorActive"/> class.
        /// </summary>
        public Std1Type6QueryCurrentProtectorActive(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.QueryWithExceptAnswer,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            // Same address encoding as the other Type-6 commands; sent as a query with an expected
            // answer.
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Extended number 246 in hex; the answer arrives through the QueryWithExceptAnswer
            // mode.
            StdOpCode = 0xF6;      // std 32 = opcode 246
        }

        #endregion // Constructors
    }
}
