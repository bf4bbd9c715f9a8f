/*
 * Write task that sends an array of 16-bit values as one set-parameter request. Its four
 * constructors accept one value or an array, signed or unsigned; the signed forms are
 * reinterpreted as unsigned before storage, so Run always sends a ushort array through
 * RdmRequestHelper and turns any exception into false.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using System;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Write
{
    internal sealed class RdmWriteInt16ParameterValueTask : RdmWriteGenericParameterValueTask<ushort>
    {
        public RdmWriteInt16ParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            ushort[] values)
            : base(identifier, port, parameterId, values)
        {
        }

        public RdmWriteInt16ParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            ushort value)
            : base(identifier, port, parameterId, value)
        {
        }

        public RdmWriteInt16ParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            short[] values)
            : this(identifier, port, parameterId, Array.ConvertAll(values, x => (ushort) x))
        {
        }

        public RdmWriteInt16ParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            short value)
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
                RdmRequestHelper.SendUShortPayloadSetParameterRequest(Identifier.RdmUniqueId, Port,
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
