using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryShortCircuit</c> (OpCode 32 - EXTCommand 242).
    /// </summary>
    internal class Std1Type6QueryShortCircuit: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryShortCircuit"/> class.
        /// </summary>
        public Std1Type6QueryShortCircuit(DaliAddressType addressType, byte address)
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
            // Extended number 242 in hex, one below the open circuit query at 243.
            StdOpCode = 0xF2;      // std 32 = opcode 242
        }

        #endregion // Constructors
    }
}
