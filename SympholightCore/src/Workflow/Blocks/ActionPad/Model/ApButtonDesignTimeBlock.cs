using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using System;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
	/// <summary>
	/// Design-time representation of a block that provides the functionality of a button on the Action Pad. It features events that can be triggered by
	/// interacting with the Action Pad button and ports to query button status and set up a few basic properties.
	/// The button can be permanently hidden on the Action Pad or have a non-default text displayed on it.
	/// </summary>
	internal class ApButtonDesignTimeBlock : TargetBasedDesignTimeBlock
	{
		/// <summary>
		/// Initializes a new object
		/// </summary>
		public ApButtonDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) :
			base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
		{
		}
	}
}
