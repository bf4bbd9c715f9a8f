using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-6</B> command <c>QueryGearType</c> (OpCode 32 - EXTCommand 237).
    /// </summary>
    internal class Std1Type6QueryGearType: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1Type6QueryGearType"/> class.
        /// </summary>
        public Std1Type6QueryGearType(DaliAddressType addressType, byte address)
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
            // Extended number 237 in hex, the same value the Type-8 RGBWAF command uses.
            StdOpCode = 0xED;      // std 32 = opcode 237
        }

        #endregion // Constructors
    }
}
