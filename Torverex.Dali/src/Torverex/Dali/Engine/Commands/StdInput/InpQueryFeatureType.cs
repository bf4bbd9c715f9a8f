/*
 * Builds a per-instance DaliInput query with opcode 0x8E. It follows the same three steps as the
 * other instance queries here: the address code from GetAddressByte, the instance code from the
 * caller's instance number, and then the opcode.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryFeatureType : DaliCommand
    {
        #region constructors

        // Command 398 / 0x8E device / 0x00 instance
        public InpQueryFeatureType(DaliAddressType addressType, byte address, byte instanceAddress) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 0x18)
        {
            // Per-instance query. The instance number is passed through unchanged.
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            // Apart from this byte, every setting matches InpQueryEventScheme. This query uses
            // 0x8E where that one uses 0x8B.
            InpOpCode = 0x8E;
        }

        #endregion constructors
    }
}
