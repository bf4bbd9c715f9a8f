/*
 * Fires an event each time the configured astronomic event arrives. A timer recomputes the event
 * time at most once per second. The trigger port fires only on the first tick of the minute in
 * which UpdateAstronomicTimespan reports a match.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine {
	using System;
	using System.Collections.Generic;
	using Torverex.Base.Utils;
	using SympholightCore.AppConfiguration;
	using SympholightCore.Workflow.Blocks.Misc.Model;
	using SympholightCore.Workflow.Engine;
	using SympholightCore.Workflow.Model;

	internal sealed class AstronomicTriggerRuntimeBlock : AstronomicRuntimeBlock {
		private readonly RuntimeEventOutPort _triggerPort;
		private readonly RuntimeObjectDataPort _nextEventDateTime;

		private long _lastExecutionTime;
		private long _lastTimerElapsed;
		private bool _passedInCurrentTimespan;

		public AstronomicTriggerRuntimeBlock(
			RuntimeWorkflowModel owner,
			INotifyInitialized notifyInitialized,
			Guid blockId,
			object designTimeBlockIdentifier,
			DateTimeProvider dateTimeProvider,
			WorkflowScheduleModes scheduleMode,
			Guid scheduleInstance)
			: base(owner, notifyInitialized, AstronomicTriggerBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, dateTimeProvider) {
			this._triggerPort = this.GetPort(AstronomicTriggerBlock.Trigger) as RuntimeEventOutPort;
			this._nextEventDateTime = this.GetPort(AstronomicTriggerBlock.NextEventDateTime) as RuntimeObjectDataPort;
		}

		/// <summary>
		/// The counter values are in microseconds, so 1000000 is one second.
		/// _passedInCurrentTimespan stays true for every matching tick in that minute and is
		/// cleared by the first tick that does not match, so one event minute fires once. The extra
		/// one-second check on _lastExecutionTime keeps any two fires at least that far apart.
		/// </summary>
		protected override void OnTimerElapsed(long eventTimeInMicros) {
			var now = HighResolutionCounter.Microseconds;
			if (now >= this._lastTimerElapsed + 1000000) {
				this._lastTimerElapsed = now;
				var result = this.UpdateAstronomicTimespan();
				if (!this._passedInCurrentTimespan && result) {
					this._passedInCurrentTimespan = true;
					if (now > this._lastExecutionTime + 1000000) {
						this._lastExecutionTime = now;
						this._triggerPort.FireEvent();
					}
				}
				if (!result) {
					this._passedInCurrentTimespan = false;
				}
			}
		}

		/// <summary>
		/// Running the block does nothing and never waits on other blocks; the trigger events come
		/// only from the timer.
		/// </summary>
		protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule) {
			waitingForBlocks = null;
			return true;
		}
	}
}
