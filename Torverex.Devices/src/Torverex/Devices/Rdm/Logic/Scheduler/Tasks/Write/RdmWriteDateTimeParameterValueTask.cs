/*
 * Write task that sends one DateTime as a set-parameter request through RdmRequestHelper,
 * addressed by the task's unique id, port, parameter id and sub-device index.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using System;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Write
{
    internal sealed class RdmWriteDateTimeParameterValueTask : RdmWriteGenericParameterValueTask<DateTime>
    {
        public RdmWriteDateTimeParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            DateTime value)
            : base(identifier, port, parameterId, value)
        {
        }

        #region Overrides of SchedulerTaskBase

        public override bool Run()
        {
            try
            {
                // Only Values[0] is sent, even when the array holds more values.
                RdmRequestHelper.SendDateTimeSetParameterRequest(Identifier.RdmUniqueId, Port,
                    (ushort) ParameterId, Values[0], Identifier.SubDeviceIndex);
            }
            catch (Exception)
            {
                // Any failure to send, including an empty Values array, is reported as false.
                return false;
            }

            return true;
        }

        #endregion
    }
}
