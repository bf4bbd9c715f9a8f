/*
 * Builds a device-level DALI input query at priority three with QueryWithoutExceptAnswer. The
 * address code comes from the base GetAddressByte helper and the instance code from the device
 * selector, with a fixed opcode.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpReadMemoryLocationByDtr1Dtr0 : DaliCommand
    {
        #region constructors

        public InpReadMemoryLocationByDtr1Dtr0(DaliAddressType addressType, byte address) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithoutExceptAnswer, false, CommandPriority.Priority3, 0, 0x18)

        {
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.Device);
            InpOpCode = 0x3C;
        }

        #endregion constructors
    }
}
