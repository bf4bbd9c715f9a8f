/*
 * Builds a device-level DaliInput query with opcode 0x33 that expects an answer at Priority2. The
 * body encodes the caller's address type and address, and it fixes the instance code to Device.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryMissingShortAddress : DaliCommand
    {
        #region constructors

        // Command 309 / 0x33 device / 0xFE instance
        public InpQueryMissingShortAddress(DaliAddressType addressType, byte address) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 0x18)
        {
            // Device-level query that uses NoInstance.
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.Device);
            // All settings match the version number query, which uses 0x34, one above this opcode.
            InpOpCode = 0x33;
        }

        #endregion constructors
    }
}
