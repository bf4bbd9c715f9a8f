/*
 * Registers the Color Box block with the ActionPad palette and builds its design-time blocks. The
 * constructor hands ApColorPickerBoxBlock.Type to the base class, and CreateDesignTimeBlock later
 * reads it back as ManufacturedType for each new block.
 */
using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
	/// <summary>
	/// A factory that provides <see cref="ApColorPickerBoxDesignTimeBlock"/> instances for use in design.
	/// </summary>
	internal sealed class ApColorPickerBoxDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
	{
		/// <summary>
		/// A single static entry shared by every factory instance that places the block in the
		/// ActionPad group.
		/// </summary>
		private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
			"ActionPad", "Color Box",
			20, 14, string.Empty,
			"Use this block to set color");

		/// <summary>
		/// Reading ApColorPickerBoxBlock.Type runs that class's static constructor first, so its
		/// port attributes are already set.
		/// </summary>
		public ApColorPickerBoxDesignTimeBlockFactory(DesignTimeContent designTimeContent, IDesignTimeWorkflowModel workflowModel) : base(ApColorPickerBoxBlock.Type, Torverex.Content.ActionPad.Controls.ContentModel.ApColorPicker.Class, designTimeContent, workflowModel, _hierarchyElement)
		{
		}

		/// <summary>
		/// Each new block takes the type stored by the base constructor.
		/// </summary>
		internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance) => new ApColorPickerBoxDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId, mode, scheduleInstance);
	}
}
