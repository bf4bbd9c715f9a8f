/*
 * Builds a per-instance DaliInput status query with opcode 0x83 that expects an answer at
 * Priority4. The instance code comes from the caller's instance number, whereas the device-level
 * status query fixes the instance to Device.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryInstanceStatus : DaliCommand
    {
        #region constructors

        // Command 387 / 0x83 device / 0x00 instance
        public InpQueryInstanceStatus(DaliAddressType addressType, byte address, byte instanceAddress) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 0x18)
        {
            // Per-instance status query, separate from the device-level status query at 0x30.
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            // The device-level status query also differs in priority: it runs at Priority2, while
            // this one runs at Priority4.
            InpOpCode = 0x83;
        }

        #endregion constructors
    }
}
