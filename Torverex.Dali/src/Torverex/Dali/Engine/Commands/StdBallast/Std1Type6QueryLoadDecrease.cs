using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryLoadDecrease</c> (OpCode 32 - EXTCommand 244).
    /// </summary>
    internal class Std1Type6QueryLoadDecrease: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryLoadDecrease"/> class.
        /// </summary>
        public Std1Type6QueryLoadDecrease(DaliAddressType addressType, byte address)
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
            // Extended number 244 in hex, one below the load increase query at 245.
            StdOpCode = 0xF4;      // std 32 = opcode 244
        }

        #endregion // Constructors
    }
}
