/*
 * Builds the device-type-8 query for the extended version number of one address. Apart from its
 * class name, this constructor is identical to Std1Type6QueryExtendedVersionNumber, down to the
 * opcode.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>QueryExtendedVersionNumber</c> (OpCode 32 - EXTCommand 255).
    /// </summary>
    internal class Std1Type8QueryExtendedVersionNumber: DaliCommand
    {
        #region Constructors

        public Std1Type8QueryExtendedVersionNumber(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.QueryWithExceptAnswer,
            false,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xFF is 255, the highest value a byte can hold and the top of the 0xE0 to 0xFF range
            // used by the type-6 and type-8 classes.
            StdOpCode = 0xFF;      // std 32 = opcode 255
        }

        #endregion // Constructors
    }
}
