/*
 * Sends an RDM request with no payload for this task's parameter ID to the identified sub-device.
 * It returns true once the send call returns, and false if the sender throws any exception.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using System;

namespace Torverex.Devices.Abstract.Rdm.Internal.Client.Commands
{
    internal sealed class RdmCommandTaskActionParameterless : RdmCommandTask
    {
        public RdmCommandTaskActionParameterless(RdmIdentifier subDeviceIdentifier, RdmPortContext context, RdmParameterId parameterId)
            : base(subDeviceIdentifier, context, parameterId)
        {
        }

        public override bool ExecuteCommand()
        {
            // Only the send itself is guarded, so a true result means the request was handed off,
            // not that a response arrived.
            try
            {
                RdmRequestSender.SendParameterlessReqStruct(Identifier.RdmUniqueId, Port, (ushort)ParameterId, Identifier.SubDeviceIndex);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
