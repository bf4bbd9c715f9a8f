/*
 * Builds a device-level DaliInput query with opcode 0x3A that expects an answer at Priority2. The
 * address and instance fields are filled in after the base constructor has set the mode and
 * priority.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryRandomAddressM : DaliCommand
    {
        #region constructors

        // Command 314 / 0x3A device / 0xFE instance
        public InpQueryRandomAddressM(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliInput,
            QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 0x18)
        {

            // Middle part of the random address. Opcode 0x3A.
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.Device);
            // This opcode lies between 0x39 of the H query and 0x3B of the L query. Every other
            // field matches theirs.
            InpOpCode = 0x3A;
        }

        #endregion constructors
    }
}
