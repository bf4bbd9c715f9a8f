/*
 * Builds one DaliInput query addressed to a whole device. The base constructor runs first with the
 * fixed mode, priority and trailing arguments. The body then fills in the address code, the Device
 * instance code and the opcode.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryDeviceCapabilities : DaliCommand
    {
        #region constructors

        public InpQueryDeviceCapabilities(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliInput,
            QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 0, 0x18)
        {
            // Answers about the device as a whole, so no instance number is taken.
            InpAddressCode = this.GetAddressByte(addressType, address, false);
            InpInstanceCode = this.GetInpInstanceByte(DaliInpInstanceAddressType.Device);
            // This query runs at Priority4, while the other device-level queries in this folder,
            // such as the version number and status queries, use Priority2.
            InpOpCode = 0x46;
        }

        #endregion constructors
    }
}
