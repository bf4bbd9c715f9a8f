using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryOperatingMode</c> (OpCode 32 - EXTCommand 252).
    /// </summary>
    internal class Std1Type6QueryOperatingMode: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryOperatingMode"/> class.
        /// </summary>
        public Std1Type6QueryOperatingMode(DaliAddressType addressType, byte address)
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
            // Extended number 252 in hex, the same value the Type-8 assigned-colour query uses.
            StdOpCode = 0xFC;      // std 32 = opcode 252
        }

        #endregion // Constructors
    }
}
