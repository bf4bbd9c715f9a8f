/*
 * Builds a per-instance DaliInput query with opcode 0x92. The caller's address type and address
 * become the address code, and the caller's instance number becomes the instance code through the
 * base-class helper.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryEventFilter16_23 : DaliCommand
    {
        #region constructors

        // Command 418 / 0x92 device / 0x00 instance
        public InpQueryEventFilter16_23(DaliAddressType addressType, byte address, byte instanceAddress) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithoutExceptAnswer, false, CommandPriority.Priority4, 0, 0x18)
        {
            // Uses QueryWithoutExceptAnswer, while the 0..7 filter query uses
            // QueryWithExceptAnswer.
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            // The 0..7, 8..15 and 16..23 filter queries use 0x90, 0x91 and 0x92. This byte alone
            // separates this frame from the 8..15 query, which uses the same mode and priority.
            InpOpCode = 0x92;
        }

        #endregion constructors
    }
}
