using System;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace Torverex.Devices.Rdm.Logic.Scheduler
{
    /// <summary>
    /// Beschreibt eine RDM-konforme Task, die auch über einen Broadcast versenden werden kann.
    /// </summary>
    /// <typeparam name="T">Datentyp des Values Felds.</typeparam> 
    internal abstract class BroadcastableTask<T> : Task
    {
        protected BroadcastableTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, params T[] values) :
            base(id, port, parameterId)
        {
            // The array is kept as passed, so later changes by the caller show through in Values.
            this.Values = values;
        }

        /// <summary>
        /// A single value is wrapped in a one-element array, so Values[0] exists on this path.
        /// </summary>
        protected BroadcastableTask(RdmIdentifier id, RdmPort port, RdmParameterId parameterId, T value) :
            this(id, port, parameterId, new[] { value })
        {
        }

        /// <summary>
        /// Ruft die eingelesenen Werte ab.
        /// </summary>
        public T[] Values { get; }

        /// <summary>
        /// Reports T at run time, for example BitArray for bit tasks.
        /// </summary>
        public Type GetValueType()
        {
            return typeof(T);
        }
    }
}
