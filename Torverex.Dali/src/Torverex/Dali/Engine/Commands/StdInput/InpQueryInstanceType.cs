/*
 * Builds an instance-level DALI input query from the caller's address type, device address and
 * instance number. It uses the base helpers for both codes and a fixed opcode at priority two.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryInstanceType : DaliCommand
    {
        #region constructors

        // Command 384 / 0x80 device / 0x00 instance
        public InpQueryInstanceType(DaliAddressType addressType, byte address, byte instanceAddress) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 0x18)
        {
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            InpOpCode = 0x80;
            // Set to one here and in no other shown command; the other commands keep whatever
            // starting value the base class gives it.
            ResendQueryCountDown = 1;
        }

        #endregion constructors
    }
}
