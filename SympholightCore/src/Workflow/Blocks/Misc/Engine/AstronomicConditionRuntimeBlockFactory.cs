/*
 * Builds the runtime block for the astronomic condition block type. The factory is registered
 * under AstronomicConditionBlock.Type, and it passes the DateTimeProvider it got at construction
 * to every AstronomicConditionRuntimeBlock it creates, so all of those blocks read the time from
 * one shared clock.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine {
	using System;
	using SympholightCore.AppConfiguration;
	using SympholightCore.Workflow.Blocks.Misc.Model;
	using SympholightCore.Workflow.Engine;
	using SympholightCore.Workflow.Model;

	internal sealed class AstronomicConditionRuntimeBlockFactory : RuntimeBlockFactory {
		private readonly DateTimeProvider _dateTimeProvider;

		public AstronomicConditionRuntimeBlockFactory(
			DateTimeProvider dateTimeProvider) : base(AstronomicConditionBlock.Type) {
			this._dateTimeProvider = dateTimeProvider;
		}

		internal override RuntimeBlock CreateRuntimeBlock(
			RuntimeWorkflowModel owner,
			INotifyInitialized notifyInitialized,
			Guid blockId,
			object designTimeBlockIdentificator,
			WorkflowScheduleModes scheduleMode,
			Guid scheduleInstance) {
			return new AstronomicConditionRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, this._dateTimeProvider, scheduleMode, scheduleInstance);
		}
	}
}
