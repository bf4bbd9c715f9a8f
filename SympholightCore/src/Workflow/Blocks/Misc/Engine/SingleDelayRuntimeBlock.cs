/*
 * Implements a one-shot hold. A trigger event sets the boolean state output to true, fires the
 * triggered event and records a release time in microseconds. When the timer callback sees that
 * this time has passed, the state returns to false and the released event fires. The hold time, in
 * seconds, starts at 1.0 and can come from the hold-time property or from the hold-time data port;
 * both paths clamp it to the range declared on the property descriptor. A new trigger before
 * release moves the release time later, so a burst of triggers ends in a single release.
 */
using System;
using System.Collections.Generic;

using Torverex.Base.Utils;

using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// Runtime Module instance of the SingleDelayModule
    /// </summary>
    sealed class SingleDelayRuntimeBlock : RuntimeBlock
    {
        readonly RuntimeDataPort<Boolean> _outputPort;
        readonly RuntimeEventOutPort _triggeredPort;
        readonly RuntimeEventOutPort _releasedPort;
        /// <summary>
        /// Seconds; always written through SetCurrentHoldTime except the defaults in the
        /// constructor and OnPortCreated.
        /// </summary>
        Double _holdTime;
        /// <summary>
        /// Int64.MaxValue means no release is pending, so the timer comparison can never succeed.
        /// </summary>
        Int64 _nextReleaseTime = Int64.MaxValue;
        /// <summary>
        /// Read once from the hold-time property descriptor and used for both the property and the
        /// port paths.
        /// </summary>
        readonly BlockPropertyValueRangeAttribute _holdTimeRange;

        /// <summary>
        /// Initializes a new <see cref="SingleDelayRuntimeBlock"/> instance.
        /// </summary>
        public SingleDelayRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
                                       Guid blockId, Object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, String targetId = null) :
            base(owner, notifyInitialized, SingleDelayBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _outputPort = GetPort(SingleDelayBlock.StatePort);
            _triggeredPort = (RuntimeEventOutPort) GetPort(SingleDelayBlock.TriggeredPort);
            _releasedPort = (RuntimeEventOutPort) GetPort(SingleDelayBlock.ReleasedPort);
            _holdTime = 1.0;
            _holdTimeRange = (BlockPropertyValueRangeAttribute) SingleDelayBlock.HoldTimeInput.PropertyDescriptor.GetAttribute(BlockPropertyValueRangeAttribute.AttributeID);
        }

        protected override Boolean RunInternal(Object initiator, Object initiatorDescriptor, RuntimePort remoteInitiator,
                                               out List<RuntimeBlock> waitingForBlocks, ref Boolean blockRequestedReschedule)
        {
            waitingForBlocks = null;

            if (initiatorDescriptor == SingleDelayBlock.TriggerPort)
            {
                // Example: a hold time of 2.5 s puts the release 2,500,000 µs after now; a later
                // trigger replaces this value instead of queuing a second release.
                _nextReleaseTime = HighResolutionCounter.Microseconds + (Int64)(_holdTime * 1000000.0); // _holdTime is in seconds
                _outputPort.SetValueFromOwner(this, true);
                _triggeredPort.FireEvent();
            }
            else if(initiatorDescriptor == SingleDelayBlock.HoldTimeInput.PortDescriptor)
            {
                // The initiator is taken to be the hold-time data port itself, and its current
                // value is clamped before it is used.
                var holdTime = ((RuntimeDataPort<Double>)initiator).CurrentValue;
                SetCurrentHoldTime(holdTime);
            }

            return true;
        }

        void SetCurrentHoldTime(Double holdTime)
        {
            // A value below Min falls back to 0.1 s, not to Min, and a warning is logged.
            if (_holdTimeRange.Min.CompareTo(holdTime) > 0)
            {
                holdTime = 0.1;
                _notifier.Warn("The input delay value of the Value Block '" + this.DisplayName + "' was not within the given range. The internal delay value is set to 0.1.");
            }

            // This check runs after the one above, so the 0.1 fallback is itself clamped if Max is
            // smaller. Example: Max 60 and input 90 give 60.0.
            if (_holdTimeRange.Max.CompareTo(holdTime) < 0)
            {
                holdTime = (Double) _holdTimeRange.Max;
                _notifier.Warn("The input delay value of the Value Block '" + this.DisplayName + "' was not within the given range. The internal delay value is set " + String.Format("{0:0.0}", holdTime) + ".");
            }

            _holdTime = holdTime;
        }

        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);

            if (port.PortDescriptor == SingleDelayBlock.HoldTimeInput.PortDescriptor)
            {
                // Creating the hold-time port resets the hold time to 0.1 s until the port
                // delivers a value.
                _holdTime = 0.1;
            }
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            if (SingleDelayBlock.HoldTimeInput.PropertyDescriptor == property.Descriptor)
            {
                // Property edits go through the same clamping as port values.
                SetCurrentHoldTime((Double) property.Value);
            }
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);

            if (SingleDelayBlock.HoldTimeInput.PropertyDescriptor == property.Descriptor)
            {
                // Applies the initial property value as soon as the property exists.
                SetCurrentHoldTime((Double) property.Value);
            }
        }

        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            // The comparison is strict, so a timer event exactly at the release time does not
            // release. Resetting to MaxValue first makes each trigger produce only one release.
            if (eventTimeInMicros > _nextReleaseTime)
            {
                _nextReleaseTime = long.MaxValue;
                _outputPort.SetValueFromOwner(this, false);
                _releasedPort.FireEvent();
            }
        }
    }
}
