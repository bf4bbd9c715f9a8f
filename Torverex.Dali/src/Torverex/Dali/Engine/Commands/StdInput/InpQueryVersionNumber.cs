/*
 * Builds a device-level DaliInput query with opcode 0x34 that expects an answer at Priority2. The
 * base constructor runs first, and then the address code, the Device instance code and the opcode
 * are filled in.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryVersionNumber : DaliCommand
    {
        #region constructors

        // Command 308 / 0x34 device / 0xFE instance
        public InpQueryVersionNumber(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliInput,
            QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 0x18)
        {
            // Device-level version query with opcode 0x34.
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.Device);
            // Only this byte differs from the missing short address query, which uses 0x33.
            InpOpCode = 0x34;
        }

        #endregion constructors
    }
}
