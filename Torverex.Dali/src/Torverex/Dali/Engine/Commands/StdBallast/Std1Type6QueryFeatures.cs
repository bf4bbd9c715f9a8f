using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryFeatures</c> (OpCode 32 - EXTCommand 240).
    /// </summary>
    internal class Std1Type6QueryFeatures: DaliCommand
{
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryFeatures"/> class.
        /// </summary>
        public Std1Type6QueryFeatures(DaliAddressType addressType, byte address)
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
            // Extended number 240 in hex, the lowest opcode among these Type-6 queries.
            StdOpCode = 0xF0;      // std 32 = opcode 240
        }

        #endregion // Constructors
    }
}
