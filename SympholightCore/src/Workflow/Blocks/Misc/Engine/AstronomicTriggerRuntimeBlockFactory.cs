/*
 * Creates AstronomicTriggerRuntimeBlock instances for the AstronomicTriggerBlock type. Each one
 * gets the DateTimeProvider passed to this factory, so every trigger block checks event times
 * against the same clock.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine {
	using System;
	using SympholightCore.AppConfiguration;
	using SympholightCore.Workflow.Blocks.Misc.Model;
	using SympholightCore.Workflow.Engine;
	using SympholightCore.Workflow.Model;

	internal sealed class AstronomicTriggerRuntimeBlockFactory : RuntimeBlockFactory {
		private readonly DateTimeProvider _dateTimeProvider;

		public AstronomicTriggerRuntimeBlockFactory(DateTimeProvider dateTimeProvider): base(AstronomicTriggerBlock.Type) {
			this._dateTimeProvider = dateTimeProvider;
		}

		internal override RuntimeBlock CreateRuntimeBlock(
			RuntimeWorkflowModel owner,
			INotifyInitialized notifyInitialized,
			Guid blockId,
			object designTimeBlockIdentificator,
			WorkflowScheduleModes scheduleMode,
			Guid scheduleInstance) {
			// The block constructor takes the provider before the schedule mode and instance,
			// which differs from this method's parameter order.
			return new AstronomicTriggerRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, this._dateTimeProvider, scheduleMode, scheduleInstance);
		}
	}
}
