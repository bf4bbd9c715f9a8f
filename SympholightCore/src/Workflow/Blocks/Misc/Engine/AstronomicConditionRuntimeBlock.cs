/*
 * Reports on its result port whether the current time lies inside the astronomic timespan computed
 * by the base block. The timespan is computed once initialization finishes and again on timer
 * ticks, at most once per second. A run writes the result only when it was started through the
 * Trigger port.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using Torverex.Base.Utils;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class AstronomicConditionRuntimeBlock : AstronomicRuntimeBlock
    {
        private readonly RuntimeDataPort<bool> _resultPort;
        /// <summary>
        /// The high-resolution counter value, in microseconds, of the last tick that recomputed the
        /// timespan. It starts at 0.
        /// </summary>
        private long _lastTimerElapsed;

        public AstronomicConditionRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentifier,
            DateTimeProvider dateTimeProvider,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
            : base(owner, notifyInitialized, AstronomicConditionBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, dateTimeProvider)
        {
            _resultPort = GetPort(AstronomicConditionBlock.Result);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The base initialization runs first, so the timespan is computed only after the block
            // is fully set up.
            UpdateAstronomicTimespan();
        }

        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            long microseconds = HighResolutionCounter.Microseconds;
            // Throttles recomputation to one per 1,000,000 microseconds. For example, if the last
            // update was at 5,000,000, a tick at 5,400,000 is ignored and a tick at 6,000,000
            // recomputes. The eventTimeInMicros argument is not used for this check.
            if (microseconds >= (_lastTimerElapsed + 1000000))
            {
                _lastTimerElapsed = microseconds;
                UpdateAstronomicTimespan();
            }
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            // Runs started by any other initiator do nothing and leave the result port unchanged.
            if (initiatorDescriptor == AstronomicConditionBlock.Trigger)
            {
                var isInAstronomicTimespan = UpdateAstronomicTimespan();
                _resultPort.SetValueFromOwner(this, isInAstronomicTimespan);
            }

            return true;
        }
    }
}
