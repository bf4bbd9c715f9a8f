/*
 * Builds the device-type-8 query for the assigned colour of one address. It uses
 * QueryWithExceptAnswer mode instead of Command, which is how every query class in this folder is
 * set up.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>QueryAssignedColor</c> (OpCode 32 - EXTCommand 252).
    /// </summary>
    internal class Std1Type8QueryAssignedColor: DaliCommand
    {
        #region Constructors

        public Std1Type8QueryAssignedColor(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.QueryWithExceptAnswer,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xFC is 252, the same byte as Std1Type6QueryOperatingMode; both classes are
            // constructed with identical base arguments.
            StdOpCode = 0xFC;      // std 32 = opcode 252
        }

        #endregion // Constructors
    }
}
