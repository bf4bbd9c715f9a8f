/*
 * Fires its output event when the value on its data input differs from the value seen on the
 * previous run. RunInternal tests the input's current value for bool, double, Int64 and String. It
 * hands the matching type to CompareAndFireEvent, which reads the value, stores it in _lastValue
 * and compares it with the value stored before. A null value or a value of any other type leaves
 * both the stored value and the event untouched. Disconnecting the input clears the stored value,
 * so the next value that arrives fires the event again.
 */
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class DataChangedEventRuntimeBlock : RuntimeBlock
    {
        private readonly RuntimeDataPort _input;
        private readonly RuntimeEventOutPort _outEvent;

        /// <summary>
        /// Value read by the previous comparison. It is null before the first run and after the
        /// input is disconnected, and a null previous value always counts as a change, so the first
        /// compared value fires.
        /// </summary>
        private object _lastValue = null;

        public DataChangedEventRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(
                  owner,
                  notifyInitialized,
                  Model.DataChangedEventBlock.Type,
                  blockId,
                  designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            this._input = this.GetPort<object, object>(Model.DataChangedEventBlock.InputPort);
            this._outEvent = (RuntimeEventOutPort)this.GetPort(Model.DataChangedEventBlock.OutputEvent);
        }

        protected override void OnPortDisconnected(RuntimePort ownPort, RuntimePort targetPort)
        {
            // Only a disconnect of the data input resets the stored value; disconnecting the event
            // output keeps it.
            if (ownPort.PortDescriptor == Model.DataChangedEventBlock.InputPort)
            {
                this._lastValue = null;
            }
        }

        protected override bool RunInternal(
            object initiator,
            object initiatorDescriptor,
            RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks,
            ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            // Every branch returns true whether or not the event fired, so the block reports
            // itself as run even for unsupported types.
            if (this._input.CurrentValue is bool)
            {
                this.CompareAndFireEvent<bool>(out waitingForBlocks);

                return true;
            }
            else if (this._input.CurrentValue is double)
            {
                this.CompareAndFireEvent<double>(out waitingForBlocks);

                return true;
            }
            else if (this._input.CurrentValue is Int64)
            {
                this.CompareAndFireEvent<Int64>(out waitingForBlocks);

                return true;
            }
            else if (this._input.CurrentValue is String)
            {
                this.CompareAndFireEvent<String>(out waitingForBlocks);

                return true;
            }

            return true;
        }

        void CompareAndFireEvent<TCurrentType>(out List<RuntimeBlock> waitingFor)
                where TCurrentType : IComparable<TCurrentType>
        {
            // The previous value is captured before _lastValue is overwritten, so the comparison
            // uses the value from the last run. Example: 5.0 followed by 5.0 compares equal and
            // stays silent, while a following 6.0 fires.
            object localLastValue = this._lastValue;
            // The waiting list from GetValue is passed straight back through RunInternal to its
            // caller.
            this._input.GetValue(this._input, out object currentValue, out waitingFor);
            this._lastValue = currentValue;

            TCurrentType currentCycleCurrentValue;
            // A change from null or to null fires without a typed comparison. Otherwise the
            // current value is cast to the tested type and compared; a previous value of a different
            // type, for example a double followed by an Int64, counts as a change.
            if ((localLastValue == null && currentValue != null)
                || (localLastValue != null && currentValue == null)
                || !(localLastValue is TCurrentType)
                || ((currentCycleCurrentValue = (TCurrentType)currentValue) is not null ? (currentCycleCurrentValue.CompareTo((TCurrentType)localLastValue) != 0) : true))
            {
                this._outEvent.FireEvent();
            }
        }
    }
}
