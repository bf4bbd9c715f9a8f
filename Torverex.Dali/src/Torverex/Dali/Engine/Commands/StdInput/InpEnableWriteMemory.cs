/*
 * Builds a device-level DALI input command. The base helpers turn the address type and address
 * into the address code and select the device instance code, then a fixed opcode is set. Unlike
 * the shown queries, it passes true as the base's third argument.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpEnableWriteMemory : DaliCommand
    {

        #region constructors

        public InpEnableWriteMemory(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliInput,
            QueryMode.Command, true, CommandPriority.Priority2, 0, 0x18)

        {
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.Device);
            InpOpCode = 0x15;
        }

        #endregion constructors
    }
}
