/*
 * Builds the device-type-8 query for the colour-type features of the chosen gear. It uses the
 * address byte from GetAddressByte and a fixed opcode, and it waits for a reply in
 * QueryWithExceptAnswer mode.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>QueryColorTypeFeatures</c> (OpCode 32 - EXTCommand 249).
    /// </summary>
    internal class Std1Type8QueryColorTypeFeatures: DaliCommand
    {
        #region Constructors

        public Std1Type8QueryColorTypeFeatures(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.QueryWithExceptAnswer,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xF9 is 249, the same byte that Std1Type6QueryReferenceRunning sends.
            StdOpCode = 0xF9;      // std 32 = opcode 249
        }

        #endregion // Constructors
    }
}
