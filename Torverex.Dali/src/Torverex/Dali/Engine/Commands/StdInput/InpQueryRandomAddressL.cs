/*
 * Builds a device-level DaliInput query with opcode 0x3B that expects an answer at Priority2. The
 * address field comes from the caller's address, and the instance field comes from the Device
 * instance type.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryRandomAddressL : DaliCommand
    {
        #region constructors

        // Command 315 / 0x3B device / 0xFE instance
        public InpQueryRandomAddressL(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliInput,
            QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 0x18)
        {
            // Low part of the random address. Opcode 0x3B.
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.Device);
            // Only this byte separates this frame from the H and M queries, so it alone decides
            // which part of the random address is requested.
            InpOpCode = 0x3B;
        }

        #endregion constructors
    }
}
