/*
 * Write task that sends an array of 32-bit values as one set-parameter request. Signed input,
 * whether one value or an array, is reinterpreted as unsigned before storage, so Run always sends
 * a uint array through RdmRequestHelper and turns any exception into false.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using System;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Write
{
    internal sealed class RdmWriteInt32ParameterValueTask : RdmWriteGenericParameterValueTask<UInt32>
    {
        public RdmWriteInt32ParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            UInt32[] values)
            : base(identifier, port, parameterId, values)
        {
        }

        public RdmWriteInt32ParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            UInt32 value)
            : base(identifier, port, parameterId, value)
        {
        }

        public RdmWriteInt32ParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            Int32[] values)
            : this(identifier, port, parameterId, Array.ConvertAll(values, x => (uint) x))
        {
        }

        public RdmWriteInt32ParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            Int32 value)
            : this(identifier, port, parameterId, new[] {value})
        {
        }

        #region Overrides of SchedulerTaskBase

        public override bool Run()
        {
            try
            {
                // The whole Values array goes out in one request, with ParameterId cast to its
                // 16-bit code.
                RdmRequestHelper.SendDWordPayloadSetParameterRequest(Identifier.RdmUniqueId, Port,
                    (ushort) ParameterId, Values, Identifier.SubDeviceIndex);
            }
            catch (Exception)
            {
                // A failed send is reported as false and is not retried here.
                return false;
            }

            return true;
        }

        #endregion
    }
}
