using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryFastFadeTime</c> (OpCode 32 - EXTCommand 253).
    /// </summary>
    internal class Std1Type6QueryFastFadeTime: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryFastFadeTime"/> class.
        /// </summary>
        public Std1Type6QueryFastFadeTime(DaliAddressType addressType, byte address)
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
            // Extended number 253 in hex, one below the minimum fast fade time query at 254.
            StdOpCode = 0xFD;      // std 32 = opcode 253
        }

        #endregion // Constructors
    }
}
