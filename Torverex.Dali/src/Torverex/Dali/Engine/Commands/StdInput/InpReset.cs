/*
 * Builds a device-level DaliInput command with opcode 0x10 that expects no answer. It encodes the
 * address and instance the same way as the device-level queries, but uses Command mode.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpReset : DaliCommand
    {

        #region constructors

        /// <summary>
        /// Unlike InpRandomise, which takes no address, this constructor lets the caller choose
        /// through addressType and address which devices the reset goes to.
        /// </summary>
        public InpReset(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliInput,
            QueryMode.Command, true, CommandPriority.Priority2, 0, 0x18)

        {
            // Device-level reset, sent with the third base argument set to true.
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.Device);
            InpOpCode = 0x10;
        }

        #endregion constructors
    }
}
