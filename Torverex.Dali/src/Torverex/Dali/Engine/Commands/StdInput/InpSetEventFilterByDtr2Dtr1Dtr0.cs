/*
 * Builds an instance-level DALI input command from the caller's address type, device address and
 * instance number, using the base helpers for both codes. Unlike the matching filter queries, it
 * is a plain command and passes true as the base's third argument, at priority four.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpSetEventFilterByDtr2Dtr1Dtr0 : DaliCommand
    {
        #region constructors

        // Command 360 / 0x68 device / 0x00 instance
        public InpSetEventFilterByDtr2Dtr1Dtr0(DaliAddressType addressType, byte address, byte instanceAddress) : base(
            DaliProtocolType.DaliInput, QueryMode.Command, true, CommandPriority.Priority4, 0, 0x18)
        {
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            InpOpCode = 0x68;
        }

        #endregion constructors
    }
}
