/*
 * Builds an instance-level DALI input query. The base helpers encode the device address and the
 * caller's instance number, and a fixed opcode selects this query. It uses QueryWithExceptAnswer
 * at priority four, like InpQueryInputValue.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryEventFilter0_7 : DaliCommand
    {
        #region constructors

        // Command 416 / 0x90 device / 0x00 instance
        public InpQueryEventFilter0_7(DaliAddressType addressType, byte address, byte instanceAddress) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 0x18)
        {
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            InpOpCode = 0x90;
        }

        #endregion constructors
    }
}
