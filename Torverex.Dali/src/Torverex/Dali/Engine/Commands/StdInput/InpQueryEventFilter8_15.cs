/*
 * Mirrors InpQueryEventFilter0_7 with the next opcode, encoding the address and instance number
 * through the same base helpers. It hands QueryWithoutExceptAnswer to the base instead of
 * QueryWithExceptAnswer and keeps priority four.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryEventFilter8_15 : DaliCommand
    {
        #region constructors

        // Command 417 / 0x91 device / 0x00 instance
        public InpQueryEventFilter8_15(DaliAddressType addressType, byte address, byte instanceAddress) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithoutExceptAnswer, false, CommandPriority.Priority4, 0, 0x18)
        {
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            InpOpCode = 0x91;
        }

        #endregion constructors
    }
}
