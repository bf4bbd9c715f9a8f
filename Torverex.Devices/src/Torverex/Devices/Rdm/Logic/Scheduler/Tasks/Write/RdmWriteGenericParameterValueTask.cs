/*
 * Generic base for write tasks that holds the values to send as an array. The single-value
 * constructor wraps the value in a one-element array, so Run overrides can always read Values.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Write
{
    internal abstract class RdmWriteGenericParameterValueTask<TValueType> : RdmDeviceSchedulerTaskBase
    {
        protected RdmWriteGenericParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            TValueType[] values)
            : base(identifier, port, parameterId)
        {
            // The caller's array reference is stored as given, so later changes to it by the
            // caller show in Values.
            Values = values;
        }

        protected RdmWriteGenericParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId,
            TValueType value)
            : this(identifier, port, parameterId, new[] {value})
        {
        }

        public TValueType[] Values { get; private set; }

        public Type GetValueType()
        {
            // Reports the element type of Values, such as BitArray for the bit-field task.
            return typeof (TValueType);
        }
    }
}
