/*
 * Writes one struct value, such as a lock state or preset record, to a device parameter through
 * the generic SET helper. Run returns false on any exception from the send.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Write
{
    internal sealed class RdmWriteStructParameterValueTask<TValueType> : RdmWriteGenericParameterValueTask<TValueType>
        where TValueType : struct
    {
        public RdmWriteStructParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            TValueType value) : base(identifier, port, parameterId, value)
        {
        }

        public override bool Run()
        {
            try
            {
                // The struct passed at construction is Values[0] and is sent to the identifier's
                // sub-device.
                RdmRequestHelper.SendGenericSetParameterRequest(Identifier.RdmUniqueId, Port, (ushort)ParameterId,
                    Values[0], Identifier.SubDeviceIndex);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
