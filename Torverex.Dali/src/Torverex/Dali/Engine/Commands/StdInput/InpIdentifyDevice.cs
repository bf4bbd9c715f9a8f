/*
 * Builds a device-level DALI input command with opcode zero, addressed through the base
 * GetAddressByte helper and using the device instance code. It runs at priority five, the only
 * command shown at that priority.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpIdentifyDevice : DaliCommand
    {
        #region constructors

        public InpIdentifyDevice(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliInput,
            QueryMode.Command, true, CommandPriority.Priority5, 0, 0x18)
        {
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.Device);
            InpOpCode = 0x00;
        }

        #endregion constructors
    }
}
