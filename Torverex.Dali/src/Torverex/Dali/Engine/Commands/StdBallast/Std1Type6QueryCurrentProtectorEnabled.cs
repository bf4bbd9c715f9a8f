using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryCurrentProtectorEnabled</c> (OpCode 32 - EXTCommand 251).
    /// </summary>
    internal class Std1Type6QueryCurrentProtectorEnabled: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryCurrentProtectorEnabled"/> class.
        /// </summary>
        public Std1Type6QueryCurrentProtectorEnabled(DaliAddressType addressType, byte address)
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
            // Extended number 251 in hex; it differs from the active query at 246 only in the
            // opcode.
            StdOpCode = 0xFB;      // std 32 = opcode 251
        }

        #endregion // Constructors
    }
}
