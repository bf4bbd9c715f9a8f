/*
 * Sends a SET with no payload for the parameter ID. The convenience factory uses it for set
 * events, comms status and factory defaults, where no value is sent. A send exception yields
 * false.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using System;

namespace Torverex.Devices.Abstract.Rdm.Internal.Client.Commands
{
    internal sealed class RdmCommandTaskTriggerSet : RdmCommandTask
    {
        public RdmCommandTaskTriggerSet(RdmIdentifier subDeviceIdentifier, RdmPortContext context, RdmParameterId parameterId)
            : base(subDeviceIdentifier, context, parameterId)
        {
        }

        public override bool ExecuteCommand()
        {
            try
            {
                RdmRequestSender.SendParameterlessSetReqStruct(Identifier.RdmUniqueId, Port, (ushort)ParameterId, Identifier.SubDeviceIndex);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
