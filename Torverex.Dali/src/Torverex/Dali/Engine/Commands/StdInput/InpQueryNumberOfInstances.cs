/*
 * Builds a device-level DaliInput query with opcode 0x35 that expects an answer at Priority2. The
 * resend countdown is set last, after the address, instance and opcode fields.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryNumberOfInstances : DaliCommand
    {
        #region constructors

        /// <summary>
        /// The caller's address type and address are the only inputs. No instance number is
        /// accepted.
        /// </summary>
        public InpQueryNumberOfInstances(DaliAddressType addressType, byte address) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 0x18)
        {
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.Device);
            InpOpCode = 0x35;
            // Resend countdown of 1, the same as InpQueryInstanceType.
            ResendQueryCountDown = 1;
        }

        #endregion constructors
    }
}
