/*
 * Builds a per-instance DaliInput query with opcode 0x81 that expects an answer at Priority4. The
 * body encodes the caller's device address first, then the instance number, and then sets the
 * opcode.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryResolution : DaliCommand
    {
        #region constructors

        // Command 401 / 0x81 device / 0x00 instance
        public InpQueryResolution(DaliAddressType addressType, byte address, byte instanceAddress) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 0x18)
        {
            // Per-instance resolution query with opcode 0x81.
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            // This opcode is one above 0x80, used by the instance type query. That query also
            // differs in using Priority2 and a resend countdown of 1.
            InpOpCode = 0x81;
        }

        #endregion constructors
    }
}
