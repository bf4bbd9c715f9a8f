/*
 * Sends a default SET request with no value for its parameter id to the identified device and
 * sub-device. Run returns false if the send throws, otherwise true.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Write
{
    internal sealed class RdmWriteSignalParameterValueTask : RdmDeviceSchedulerTaskBase
    {
        public RdmWriteSignalParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId) : base(identifier, port, parameterId)
        {
        }

        public override bool Run()
        {
            try
            {
                // Only the parameter id and addressing are sent; the base class holds no value for
                // this task.
                RdmRequestHelper.SendDefaultSetParameterRequest(Identifier.RdmUniqueId, Port, (ushort)ParameterId, Identifier.SubDeviceIndex);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
