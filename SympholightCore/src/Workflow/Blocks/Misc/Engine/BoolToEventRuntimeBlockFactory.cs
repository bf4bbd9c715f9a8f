/*
 * Creates BoolToEventRuntimeBlock instances for the BoolToEventBlock type. The block needs no
 * shared services, so a single factory reached through Instance serves all of them.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine {
	using System;
	using SympholightCore.Workflow.Blocks.Misc.Model;
	using SympholightCore.Workflow.Engine;
	using SympholightCore.Workflow.Model;

	internal sealed class BoolToEventRuntimeBlockFactory : RuntimeBlockFactory {
		private BoolToEventRuntimeBlockFactory() : base(BoolToEventBlock.Type) {
		}

		internal override RuntimeBlock CreateRuntimeBlock(
			RuntimeWorkflowModel owner,
			INotifyInitialized notifyInitialized,
			Guid blockId,
			object designTimeBlockIdentificator,
			WorkflowScheduleModes scheduleMode,
			Guid scheduleInstance) {
			return new BoolToEventRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
		}

		/// <summary>
		/// The constructor is private, so this static field is the only way to get the factory.
		/// </summary>
		public static BoolToEventRuntimeBlockFactory Instance = new BoolToEventRuntimeBlockFactory();
	}
}
