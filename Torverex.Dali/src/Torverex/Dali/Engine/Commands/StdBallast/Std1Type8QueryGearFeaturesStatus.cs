/*
 * Builds the device-type-8 query that reads the gear features status of the addressed gear. It
 * uses QueryWithExceptAnswer mode at priority 5, like the other type-8 queries.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>QueryGearFeaturesStatus</c> (OpCode 32 - EXTCommand 247).
    /// </summary>
    internal class Std1Type8QueryGearFeaturesStatus: DaliCommand
    {
        #region Constructors

        public Std1Type8QueryGearFeaturesStatus(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.QueryWithExceptAnswer,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xF7 is 247, the same byte as Std1Type6QueryThermalShutDown; only the class tells
            // the two apart.
            StdOpCode = 0xF7;      // std 32 = opcode 247
        }

        #endregion // Constructors
    }
}
