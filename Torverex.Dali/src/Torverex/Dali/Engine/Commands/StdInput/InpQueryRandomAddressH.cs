/*
 * Builds a device-level DALI input query. The address type and address go through the base
 * GetAddressByte helper, the instance code is the device selector and the opcode is fixed. No
 * instance number is taken.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryRandomAddressH : DaliCommand
    {
        #region constructors

        // Command 313 / 0x39 device / 0xFE instance
        public InpQueryRandomAddressH(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliInput,
            QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 0x18)
        {
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.Device);
            InpOpCode = 0x39;
        }

        #endregion constructors
    }
}
