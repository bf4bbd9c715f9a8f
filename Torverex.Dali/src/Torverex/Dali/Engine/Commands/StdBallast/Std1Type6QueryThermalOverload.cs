using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryThermalOverload</c> (OpCode 32 - EXTCommand 248).
    /// </summary>
    internal class Std1Type6QueryThermalOverload: DaliCommand
{
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryThermalOverload"/> class.
        /// </summary>
        public Std1Type6QueryThermalOverload(DaliAddressType addressType, byte address)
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
            // Extended number 248 in hex, one above the thermal shutdown query at 247.
            StdOpCode = 0xF8;      // std 32 = opcode 248
        }

        #endregion // Constructors
    }
}
