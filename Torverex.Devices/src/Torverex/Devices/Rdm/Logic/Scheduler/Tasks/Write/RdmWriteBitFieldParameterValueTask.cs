/*
 * Write task that sends a bit array as a set-parameter request with a byte payload. Run turns each
 * bit into one byte, sends the bytes to the target device and sub-device through RdmRequestHelper,
 * and reports any exception as false.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using System;
using System.Collections;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Write
{
    internal sealed class RdmWriteBitFieldParameterValueTask : RdmWriteGenericParameterValueTask<BitArray>
    {
        public RdmWriteBitFieldParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            BitArray value)
            : base(identifier, port, parameterId, value)
        {
        }

        #region Overrides of SchedulerTaskBase

        public override bool Run()
        {
            try
            {
                // Only the first array element is sent; an empty or null Values array throws here
                // and Run returns false.
                var value = Values[0];
                // One byte per bit, not packed: the bits true, false, true become the bytes 1, 0,
                // 1.
                var valueByteArray = new byte[value.Length];

                for (var i = 0; i < value.Length; i++)
                {
                    valueByteArray[i] = Convert.ToByte(value[i]);
                }

                RdmRequestHelper.SendBytePayloadSetParameterRequest(Identifier.RdmUniqueId, Port,
                    (ushort) ParameterId,
                    valueByteArray, Identifier.SubDeviceIndex);
            }
            catch (Exception)
            {
                // Any exception, from the conversion or from the send, becomes a false result for
                // ProcessTask.
                return false;
            }

            return true;
        }

        #endregion
    }
}
