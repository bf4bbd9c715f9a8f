/*
 * Sends a request carrying one string value together with a personality ID, addressed to the
 * identifier's sub-device. An exception from the sender yields false.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using System;

namespace Torverex.Devices.Abstract.Rdm.Internal.Client.Commands
{
    internal sealed class RdmCommandTaskReadString : RdmCommandTaskReadEntryBase<string>
    {
        private readonly int m_PersonalityId;

        public RdmCommandTaskReadString(RdmIdentifier subDeviceIdentifier, RdmPortContext context, RdmParameterId parameterId, string value, int personalityId = -1)
            : base(subDeviceIdentifier, context, parameterId, value)
        {
            // Defaults to -1; for manufacturer-specific string parameters the convenience factory
            // passes the DeviceModel value here.
            m_PersonalityId = personalityId;
        }

        public override bool ExecuteCommand()
        {
            try
            {
                RdmRequestSender.SendReqStruct(Identifier.RdmUniqueId, Port, (ushort)ParameterId, Values[0], Identifier.SubDeviceIndex, m_PersonalityId);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
