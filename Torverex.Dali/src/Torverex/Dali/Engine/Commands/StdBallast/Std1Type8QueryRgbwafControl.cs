/*
 * Builds the device-type-8 query that reads the RGBWAF control setting of the chosen gear. It is
 * sent in QueryWithExceptAnswer mode at priority 5.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>QueryRgbwafControl</c> (OpCode 32 - EXTCommand 251).
    /// </summary>
    internal class Std1Type8QueryRgbwafControl: DaliCommand
    {
        #region Constructors

        public Std1Type8QueryRgbwafControl(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.QueryWithExceptAnswer,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xFB is 251, which Std1Type6QueryCurrentProtectorEnabled also uses with the same
            // base arguments.
            StdOpCode = 0xFB;      // std 32 = opcode 251
        }

        #endregion // Constructors
    }
}
