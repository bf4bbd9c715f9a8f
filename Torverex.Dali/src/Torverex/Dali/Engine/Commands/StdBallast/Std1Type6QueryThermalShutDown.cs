using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryThermalShutDown</c> (OpCode 32 - EXTCommand 247).
    /// </summary>
    internal class Std1Type6QueryThermalShutDown: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryThermalShutDown"/> class.
        /// </summary>
        public Std1Type6QueryThermalShutDown(DaliAddressType addressType, byte address)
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
            // Extended number 247 in hex, one below the thermal overload query at 248.
            StdOpCode = 0xF7;      // std 32 = opcode 247
        }

        #endregion // Constructors
    }
}
