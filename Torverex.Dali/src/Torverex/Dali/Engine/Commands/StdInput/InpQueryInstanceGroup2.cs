/*
 * Builds a per-instance DaliInput query with opcode 0x8A that expects an answer at Priority4. The
 * caller's address type and address feed GetAddressByte, and the instance number feeds
 * GetInpInstanceByte.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryInstanceGroup2 : DaliCommand
    {
        #region constructors

        // Command 394 / 0x8A device / 0x00 instance
        public InpQueryInstanceGroup2(DaliAddressType addressType, byte address, byte instanceAddress) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 0x18)

        {
            // Same frame as InpQueryInstanceGroup1 except for the opcode.
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            // Every other field is set exactly as in the group 1 and primary group queries, so
            // this byte alone decides which group is requested.
            InpOpCode = 0x8A;
        }

        #endregion constructors
    }
}
