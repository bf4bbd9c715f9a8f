using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryMinFastFadeTime</c> (OpCode 32 - EXTCommand 254).
    /// </summary>
    internal class Std1Type6QueryMinFastFadeTime: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryMinFastFadeTime"/> class.
        /// </summary>
        public Std1Type6QueryMinFastFadeTime(DaliAddressType addressType, byte address)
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
            // Extended number 254 in hex, one above the fast fade time query at 253.
            StdOpCode = 0xFE;      // std 32 = opcode 254
        }

        #endregion // Constructors
    }
}
