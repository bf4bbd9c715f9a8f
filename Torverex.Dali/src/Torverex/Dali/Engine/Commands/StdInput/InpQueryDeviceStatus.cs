/*
 * Builds a device-level DaliInput status query that expects an answer. The base constructor runs
 * first with the fixed settings, and the body then sets the address code from the caller's address
 * type and address, the Device instance code and opcode 0x30.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryDeviceStatus : DaliCommand
    {
        #region constructors

        // Command 400 / 0x30 device / 0xFE instance
        public InpQueryDeviceStatus(DaliAddressType addressType, byte address) :
            base(DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 0x18)
        {
            // Device-level status uses NoInstance. The instance-level status query uses
            // InstanceByNumber.
            InpAddressCode = this.GetAddressByte(addressType, address, false);
            // No instance number is passed here, unlike the per-instance queries such as
            // InpQueryInstanceStatus, which hand the caller's instance number to this helper.
            InpInstanceCode = this.GetInpInstanceByte(DaliInpInstanceAddressType.Device);
            InpOpCode = 0x30;
        }

        #endregion constructors
    }
}
