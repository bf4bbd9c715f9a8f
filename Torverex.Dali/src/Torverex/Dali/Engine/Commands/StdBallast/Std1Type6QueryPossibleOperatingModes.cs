using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryPossibleOperatingModes</c> (OpCode 32 - EXTCommand 239).
    /// </summary>
    internal class Std1Type6QueryPossibleOperatingModes: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryPossibleOperatingModes"/> class.
        /// </summary>
        public Std1Type6QueryPossibleOperatingModes(DaliAddressType addressType, byte address)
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
            // Extended number 239 in hex, one below the features query at 240.
            StdOpCode = 0xEF;      // std 32 = opcode 239
        }

        #endregion // Constructors
    }
}
