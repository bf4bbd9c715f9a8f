/*
 * Builds an instance-level DALI input query laid out like InpQueryInputValue but with the next
 * opcode. It uses QueryWithoutExceptAnswer and priority one, the only command shown at that
 * priority.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryInputValueLatch : DaliCommand
    {
        #region constructors

        // Command 413 / 0x8D device / 0x00 instance
        public InpQueryInputValueLatch(DaliAddressType addressType, byte address, byte instanceAddress) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithoutExceptAnswer, false, CommandPriority.Priority1, 0, 0x18)
        {
            // The only shown command that sets DoStopSequenceOnNoAnswer; it is set before the
            // address and instance codes are filled in.
            DoStopSequenceOnNoAnswer = true;
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);

            InpOpCode = 0x8D;
        }

        #endregion constructors
    }
}
