using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryReferenceMeasurementFailed</c> (OpCode 32 - EXTCommand 250).
    /// </summary>
    internal class Std1Type6QueryReferenceMeasurementFailed: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryReferenceMeasurementFailed"/> class.
        /// </summary>
        public Std1Type6QueryReferenceMeasurementFailed(DaliAddressType addressType, byte address)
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
            // Extended number 250 in hex, the same value the Type-8 DTR0 colour query uses.
            StdOpCode = 0xFA;      // std 32 = opcode 250
        }

        #endregion // Constructors
    }
}
