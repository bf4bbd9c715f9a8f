using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryLoadIncrease</c> (OpCode 32 - EXTCommand 245).
    /// </summary>
    internal class Std1Type6QueryLoadIncrease: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryLoadIncrease"/> class.
        /// </summary>
        public Std1Type6QueryLoadIncrease(DaliAddressType addressType, byte address)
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
            // Extended number 245 in hex, the same value the Type-8 assign-colour command uses.
            StdOpCode = 0xF5;      // std 32 = opcode 245
        }

        #endregion // Constructors
    }
}
