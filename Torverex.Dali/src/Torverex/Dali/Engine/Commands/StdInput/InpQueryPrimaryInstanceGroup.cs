/*
 * Builds a per-instance DaliInput query with opcode 0x88 that expects an answer at Priority4. The
 * address type, address and instance number come from the caller, and the base-class helpers
 * encode them into the address and instance fields.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryPrimaryInstanceGroup : DaliCommand
    {
        #region constructors

        // Command 392 / 0x88 device / 0x00 instance
        public InpQueryPrimaryInstanceGroup(DaliAddressType addressType, byte address, byte instanceAddress) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 0x18)

        {
            // Per-instance query for the primary instance group.
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            // The group 1 and group 2 queries, 0x89 and 0x8A, share every other setting with this
            // one, so only this byte selects the primary group.
            InpOpCode = 0x88;
        }

        #endregion constructors
    }
}
