using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryDimmingCurve</c> (OpCode 32 - EXTCommand 238).
    /// </summary>
    internal class Std1Type6QueryDimmingCurve: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryDimmingCurve"/> class.
        /// </summary>
        public Std1Type6QueryDimmingCurve(DaliAddressType addressType, byte address)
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
            // Extended number 238 in hex, the same value that the Type-8 copy command uses.
            StdOpCode = 0xEE;      // std 32 = opcode 238
        }

        #endregion // Constructors
    }
}
