using System;
using System.Linq;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.Workflow.Blocks.Mathematics.Engine
{
	/// <summary>
	/// Runtime part of math blocks.
	/// </summary>
	internal abstract class CommonMathRuntimeBlock : EventTriggeredRuntimeBlock
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="notifyInitialized"></param>
		/// <param name="type"></param>
		/// <param name="blockId"></param>
		/// <param name="designTimeBlockIdentifier"></param>
		protected CommonMathRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
			IBlockType type, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
			: base(owner, notifyInitialized, type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
		{
		}

		/// <summary>
		/// Called when a property has been changed.
		/// </summary>
		/// <param name="property">The property.</param>
		protected override void OnPropertyChanged(RuntimeBlockProperty property)
		{
			base.OnPropertyChanged(property);

			// Any property whose identifier contains "Input" reschedules the block, but only when
			// it is not event based; event-based blocks wait for their trigger.
			if (property.Descriptor.Identifier.Contains("Input") &&
				!this.GetPropertyValue<bool, bool>(EventTriggeredBlock.IsEventBased))
			{
				ScheduleBlock(property);
			}
		}
	}
}
