/*
 * Turns a boolean input into one of two events: true fires the true port and false fires the false
 * port. When the FireOnChanged property is set, an event fires only if the value differs from the
 * last one fired.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine {
	using System;
	using System.Collections.Generic;
	using SympholightCore.Workflow.Blocks.Misc.Model;
	using SympholightCore.Workflow.Engine;
	using SympholightCore.Workflow.Model;

	internal sealed class BoolToEventRuntimeBlock : RuntimeBlock {
		private readonly RuntimeDataPort<bool> _input;
		private readonly RuntimeEventOutPort _outEventTrue;
		private readonly RuntimeEventOutPort _outEventFalse;

		private bool? _lastBoolValue;

		public BoolToEventRuntimeBlock(
			RuntimeWorkflowModel owner,
			INotifyInitialized notifyInitialized,
			Guid blockId,
			object designTimeBlockIdentifier,
			WorkflowScheduleModes scheduleMode,
			Guid scheduleInstance)
			: base(owner, notifyInitialized, BoolToEventBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, null) {
			this._input = this.GetPort<bool, bool>(BoolToEventBlock.BoolInputPort);
			this._outEventTrue = this.GetPort(BoolToEventBlock.TrueOutputEvent) as RuntimeEventOutPort;
			this._outEventFalse = this.GetPort(BoolToEventBlock.FalseOutputEvent) as RuntimeEventOutPort;
		}

		protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule) {
			bool value;
			// A non-null waitingForBlocks means the input is not available yet, so nothing fires,
			// but the block still reports success.
			this._input.GetValue(this._input, out value, out waitingForBlocks);

			if (waitingForBlocks == null) {
				var fireOnChange = this.GetPropertyValue<bool, bool>(BoolToEventBlock.FireOnChangedProperty);
				if (!fireOnChange) {
					this.FireEvent(value);
				} else {
					// A null last value means nothing has been recorded yet, so the first value
					// always fires. For example, with FireOnChanged set, the inputs true, true,
					// false fire True, then nothing, then False.
					if (this._lastBoolValue == null || this._lastBoolValue.Value != value) {
						this.FireEvent(value);
						this._lastBoolValue = value;
					}
				}
			}

			return true;
		}

		protected override void OnPropertyChanged(RuntimeBlockProperty property) {
			base.OnPropertyChanged(property);

			if (property.Descriptor == BoolToEventBlock.FireOnChangedProperty) {
				// Changing FireOnChanged sets the last value to the input's current value, so the
				// next run fires only if the input differs from it.
				this._lastBoolValue = this._input.CurrentValue;
			}
		}

		private void FireEvent(bool value) {
			if (value) {
				this._outEventTrue.FireEvent();
			} else {
				this._outEventFalse.FireEvent();
			}
		}
	}
}
