/*
 * Write task that sends an array of bytes as one set-parameter request. Signed bytes, whether one
 * value or an array, are reinterpreted as unsigned before storage, so Run always sends a byte
 * array through the same RdmRequestHelper call the bit-field task uses and turns any exception
 * into false.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using System;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Write
{
    internal sealed class RdmWriteInt8ParameterValueTask : RdmWriteGenericParameterValueTask<Byte>
    {
        public RdmWriteInt8ParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            byte value)
            : base(identifier, port, parameterId, value)
        {
        }

        public RdmWriteInt8ParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            Byte[] values)
            : base(identifier, port, parameterId, values)
        {
        }

        public RdmWriteInt8ParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            sbyte value)
            : this(identifier, port, parameterId, new[] {value})
        {
        }

        public RdmWriteInt8ParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            sbyte[] values)
            : this(identifier, port, parameterId, Array.ConvertAll(values, x => (byte) x))
        {
        }

        #region Overrides of SchedulerTaskBase

        public override bool Run()
        {
            try
            {
                // The whole Values array goes out in one request, with ParameterId cast to its
                // 16-bit code.
                RdmRequestHelper.SendBytePayloadSetParameterRequest(Identifier.RdmUniqueId, Port,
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
