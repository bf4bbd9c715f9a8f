/*
 * Builds the device-type-8 query that reads a colour value selected by DTR0 for the addressed
 * gear. It is sent in QueryWithExceptAnswer mode at priority 5.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>QueryColorValueByDtr0</c> (OpCode 32 - EXTCommand 250).
    /// </summary>
    internal class Std1Type8QueryColorValueByDtr0: DaliCommand
    {
        #region Constructors

        public Std1Type8QueryColorValueByDtr0(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.QueryWithExceptAnswer,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xFA is 250; Std1Type6QueryReferenceMeasurementFailed sets the same byte, and the
            // base arguments of the two classes match.
            StdOpCode = 0xFA;      // std 32 = opcode 250
        }

        #endregion // Constructors
    }
}
