using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
	/// <summary>
	/// Manufacturer of DesignTime blocks that provide the functionality of buttons on the ActionPad. They feature events that can be triggered by
	/// interacting with the ActionPad buttons and ports to query button status and set up a few basic properties.
	/// The button can be permanently hidden on the ActionPad or have a non-default text displayed on it.
	/// </summary>
	internal sealed class ApButtonDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
	{
		/// <summary>
		/// Shares the "ActionPad" palette group and priority 20 with the Color Box. Order 2 places
		/// it in that group next to the Color Box at order 14.
		/// </summary>
		private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
			"ActionPad", "Push Button",
			20, 2, string.Empty,
			"Use this block to use button press and release events to trigger elements in the Workflow Designer, e.g. if you want to start a Sequence from an Action Pad Button.");

		/// <summary>
		/// Ties the block type to the ApButton content class, so this factory makes blocks for that
		/// kind of Action Pad control.
		/// </summary>
		public ApButtonDesignTimeBlockFactory(DesignTimeContent designTimeContent, IDesignTimeWorkflowModel workflowModel) : base(ApButtonBlock.Type, Torverex.Content.ActionPad.Controls.ContentModel.ApButton.Class, designTimeContent, workflowModel, _hierarchyElement)
		{
		}

		/// <summary>
		/// Passes ManufacturedType, which is set from the base constructor, rather than
		/// ApButtonBlock.Type directly, so the created block always matches this factory's type.
		/// </summary>
		internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance) => new ApButtonDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId, mode, scheduleInstance);
	}
}
