using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryOpenCircuit</c> (OpCode 32 - EXTCommand 243).
    /// </summary>
    internal class Std1Type6QueryOpenCircuit: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryOpenCircuit"/> class.
        /// </summary>
        public Std1Type6QueryOpenCircuit(DaliAddressType addressType, byte address)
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
            // Extended number 243 in hex, one above the short circuit query at 242.
            StdOpCode = 0xF3;      // std 32 = opcode 243
        }

        #endregion // Constructors
    }
}
