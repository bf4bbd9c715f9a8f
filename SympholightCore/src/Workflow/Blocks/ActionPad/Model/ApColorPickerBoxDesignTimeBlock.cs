using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using System;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
	/// <summary>
	/// <para>
	/// A block that provides the functionality of a ProPhotoColorBlockType Property on the Action Pad. Its ports can be used to query the
	/// values of the stored <see cref="SympholightCore.Workflow.Model.DataTypes.PhotoColor"/> object resp. its components to get the
	/// color stored in it and to set up a few basic input and output ports. Alternatively inputs and outputs can be bound to endpoints
	/// which provide PhotoColor-stored values (one block per endpoint are allowed).
	/// </para>
	/// <para>
	/// PhotoColor objects internally use RGBA values in a 64 bit integer ('long'), so in order to set and query the RGBA value
	/// <see cref="Int64"/> ports are used in this block.
	/// </para>
	/// </summary>
	internal class ApColorPickerBoxDesignTimeBlock : TargetBasedDesignTimeBlock
	{
		/// <summary>
		/// Initializes a new object
		/// </summary>
		public ApColorPickerBoxDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) :
			base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
		{
		}

	}
}
