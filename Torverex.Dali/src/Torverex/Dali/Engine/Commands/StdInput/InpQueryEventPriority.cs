/*
 * Builds a per-instance DaliInput query that expects an answer at Priority4. After the base
 * constructor has run, the body sets the address code, an instance code built from the caller's
 * instance number, and opcode 0x84.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryEventPriority : DaliCommand
    {
        #region constructors

        // Command 388 / 0x84 device / 0x00 instance
        public InpQueryEventPriority(DaliAddressType addressType, byte address, byte instanceAddress) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 0x18)
        {
            // Per-instance query. The caller chooses the instance through instanceAddress.
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            // The event scheme and feature type queries use the same mode, priority and instance
            // encoding as this one, so the opcode alone tells these frames apart.
            InpOpCode = 0x84;
        }

        #endregion constructors
    }
}
