/*
 * Builds the device-type-8 command that copies the report into the temporary values of the chosen
 * gear. It uses plain command mode at priority 5.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>CopyReportToTemporary</c> (OpCode 32 - EXTCommand 238).
    /// </summary>
    internal class Std1Type8CopyReportToTemporary: DaliCommand
    {
        #region Constructors

        public Std1Type8CopyReportToTemporary(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.Command,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xEE is 238; Std1Type6QueryDimmingCurve uses the same byte but as a query, so only
            // the class decides how a reply is expected.
            StdOpCode = 0xEE;      // std 32 = opcode 238
        }

        #endregion // Constructors
    }
}
