/*
 * Fires an event on a fixed interval, driven by the engine's OnTimerElapsed calls. The first timer
 * call after a reset anchors the schedule. Later event times are computed as whole intervals from
 * that anchor, so calls that arrive late do not shift the grid. Changing the interval, or enabling
 * the block, clears the anchor so the schedule restarts.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal class PeriodicTriggerRuntimeBlock : RuntimeBlock
    {
        private const long SecondInMicros = 1000000;
        private readonly RuntimeEventOutPort _triggerPort;

        /// <summary>
        /// The interval in microseconds, after the seconds value is rounded to one decimal.
        /// </summary>
        private long _timerIntervalInMicros;
        /// <summary>
        /// The next due time; zero makes the next timer call fire at once.
        /// </summary>
        private long _fireNextTriggerEventInMicros;
        /// <summary>
        /// The anchor of the schedule; zero or less means the next timer call becomes the anchor.
        /// </summary>
        private long _firstTriggerEventInMicros;
        /// <summary>
        /// When false, the timer call that sets the anchor does not fire, and the first event comes
        /// one interval later.
        /// </summary>
        private bool _fireInitialEvent;

        private long _onTimerElapsedCounter;

        public PeriodicTriggerRuntimeBlock(
            RuntimeWorkflowModel owner, 
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, PeriodicTriggerBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, null)
        {
            _fireInitialEvent = this.GetPropertyValue(PeriodicTriggerBlock.FireInitialEvent);
            SetTimerIntervalInMicros(this.GetPropertyValue(PeriodicTriggerBlock.Interval));
            _triggerPort = GetPort(PeriodicTriggerBlock.Trigger) as RuntimeEventOutPort;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            if (property.Descriptor == PeriodicTriggerBlock.Interval)
            {
                SetTimerIntervalInMicros(((RuntimeBlockProperty<double>) property).Value);
            }
            if (property.Descriptor == PeriodicTriggerBlock.FireInitialEvent)
            {
                _fireInitialEvent = ((RuntimeBlockProperty<bool>)property).Value;
            }
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            return true;
        }

        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            // Timer calls that come before the due time only bump the counter.
            if (_fireNextTriggerEventInMicros <= eventTimeInMicros)
            {
                if (_firstTriggerEventInMicros <= 0)
                {
                    _firstTriggerEventInMicros = eventTimeInMicros;
                }
                _fireNextTriggerEventInMicros = CalcNextEventTime(eventTimeInMicros, _firstTriggerEventInMicros, _timerIntervalInMicros);
                // Skips firing only on the call that just set the anchor and only while the
                // initial event is turned off.
                if (_firstTriggerEventInMicros != eventTimeInMicros || _fireInitialEvent)
                {
                    _triggerPort.FireEvent();
                }
            }
            _onTimerElapsedCounter++;
        }

        protected override void OnEnabledChanged(bool newEnabledState)
        {
            if (newEnabledState)
            {
                // Re-enabling restarts the schedule from the next timer call, not from the old
                // grid.
                _firstTriggerEventInMicros = 0;
                _fireNextTriggerEventInMicros = 0;
            }
        }

        /// <summary>
        /// For example, with an anchor of 1,000,000, an interval of 500,000 and a current time of
        /// 2,200,000, the delta is 1,200,000. That gives 2 whole ticks, so the next event is
        /// 2,500,000.
        /// </summary>
        private static long CalcNextEventTime(long currentTimeInMicros, long firstTriggerEventInMicros, long timerIntervalInMicros)
        {
            var timeDelta = currentTimeInMicros - firstTriggerEventInMicros;
            var elapsedTimerTicks = timeDelta/timerIntervalInMicros;
            return firstTriggerEventInMicros + elapsedTimerTicks*timerIntervalInMicros + timerIntervalInMicros;
        }

        private void SetTimerIntervalInMicros(double timeInSeconds)
        {
            // The value is rounded to one decimal before conversion, so 1.26 seconds becomes
            // 1,300,000 microseconds. Changing the interval also restarts the schedule.
            _timerIntervalInMicros = (long)(Math.Round(timeInSeconds, 1) * SecondInMicros);
            _firstTriggerEventInMicros = 0;
            _fireNextTriggerEventInMicros = 0;
        }
    }
}
