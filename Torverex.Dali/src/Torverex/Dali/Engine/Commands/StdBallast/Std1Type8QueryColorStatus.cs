/*
 * Builds the device-type-8 query that reads the colour status of the addressed gear. It is queued
 * at priority 5 and expects an answer through QueryWithExceptAnswer mode.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>QueryColorStatus</c> (OpCode 32 - EXTCommand 248).
    /// </summary>
    internal class Std1Type8QueryColorStatus: DaliCommand
    {
        #region Constructors

        public Std1Type8QueryColorStatus(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.QueryWithExceptAnswer,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xF8 is 248, which is also the opcode of Std1Type6QueryThermalOverload.
            StdOpCode = 0xF8;      // std 32 = opcode 248
        }

        #endregion // Constructors
    }
}
