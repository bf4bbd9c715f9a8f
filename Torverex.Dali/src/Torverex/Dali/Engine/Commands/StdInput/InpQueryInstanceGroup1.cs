/*
 * Builds a per-instance DaliInput query with opcode 0x89 that expects an answer. The base
 * constructor sets the mode and Priority4, and the body encodes the target device and the instance
 * the caller chooses.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryInstanceGroup1 : DaliCommand
    {
        #region constructors

        // Command 393 / 0x89 device / 0x00 instance
        public InpQueryInstanceGroup1(DaliAddressType addressType, byte address, byte instanceAddress) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 0x18)

        {
            // Per-instance query for group 1. Group 2 uses opcode 0x8A.
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            // The primary instance group query uses 0x88, one below this opcode, with the same
            // mode, priority and instance encoding.
            InpOpCode = 0x89;
        }

        #endregion constructors
    }
}
