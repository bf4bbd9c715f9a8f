/*
 * Sends a default GET request for its parameter id to the identified device and sub-device. Run
 * returns false if the send throws, otherwise true.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Read
{
    internal sealed class RdmDeviceReadParameterValueTask : RdmDeviceSchedulerTaskBase
    {
        public RdmDeviceReadParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId) : base(identifier, port,parameterId)
        {
        }

        public override bool Run()
        {
            try
            {
                RdmRequestHelper.SendDefaultGetParameterRequest(Identifier.RdmUniqueId, Port, (ushort) ParameterId, Identifier.SubDeviceIndex);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
