/*
 * Registers for status messages of one type by sending that type as a single payload byte. Unlike
 * the sensor and string tasks, it always addresses sub-device index 0.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using System;

namespace Torverex.Devices.Abstract.Rdm.Internal.Client.Commands
{
    internal sealed class RdmCommandTaskRegisterForStatusMessages : RdmCommandTask
    {
        private readonly RdmStatusMessageType m_StatusType;

        public RdmStatusMessageType StatusType => m_StatusType;

        public RdmCommandTaskRegisterForStatusMessages(RdmIdentifier subDeviceIdentifier, RdmPortContext context, RdmStatusMessageType statusType)
            : base(subDeviceIdentifier, context, RdmParameterId.StatusMessages)
        {
            m_StatusType = statusType;
        }

        public override bool ExecuteCommand()
        {
            try
            {
                // The cast narrows the status type to one byte for the payload.
                RdmRequestSender.SendReqStruct(Identifier.RdmUniqueId, Port, (ushort)ParameterId, new byte[1] { (byte)StatusType }, 0);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
