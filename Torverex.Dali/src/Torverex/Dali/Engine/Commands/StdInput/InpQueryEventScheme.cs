/*
 * Builds a per-instance DaliInput query with opcode 0x8B that expects an answer at Priority4. The
 * base constructor receives the fixed settings, and the body encodes the caller's address and
 * instance number into the address and instance fields.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryEventScheme : DaliCommand
    {
        #region constructors

        // Command 395 / 0x8B device / 0x00 instance
        public InpQueryEventScheme(DaliAddressType addressType, byte address, byte instanceAddress) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 0x18)
        {
            // Per-instance query that uses opcode 0x8B for the event scheme.
            InpAddressCode = GetAddressByte(addressType, address, false);
            // This constructor does no range check on instanceAddress. Whatever byte the caller
            // passes goes straight to GetInpInstanceByte.
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            InpOpCode = 0x8B;
        }

        #endregion constructors
    }
}
