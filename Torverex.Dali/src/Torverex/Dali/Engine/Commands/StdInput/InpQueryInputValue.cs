/*
 * Builds an instance-level DALI input query from the caller's address type, device address and
 * instance number. The base helpers produce the address and instance codes, with a fixed opcode,
 * QueryWithExceptAnswer and priority four.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryInputValue : DaliCommand
    {
        #region constructors

        // Command 412 / 0x8C device / 0x00 instance
        public InpQueryInputValue(DaliAddressType addressType, byte address, byte instanceAddress) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 0x18)
        {
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            InpOpCode = 0x8C;
        }

        #endregion constructors
    }
}
