/*
 * Registers the design-time factory for CheckObjectPropertyBlock.Type. The private constructor
 * hands the base factory that block type and a static palette entry, and the single public
 * Instance is the only object ever built. CreateDesignTimeBlock then creates a
 * CheckObjectPropertyDesignTimeBlock at the given position, tab view, block id and schedule.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ContentModel.Model
{
	#region Factory

	internal sealed class CheckObjectPropertyDesignTimeBlockFactory : DesignTimeBlockFactory
	{
		//
		// Core
		//

		#region Constructors

		private CheckObjectPropertyDesignTimeBlockFactory() : base(CheckObjectPropertyBlock.Type, _hierarchyElement)
		{
		}

		#endregion

		#region Public methods

		public override bool CreatesInstanceBasedBlocks
		{
			get { return false; }
		}

		#endregion

		#region Protected

		internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
		{
			// The targetId argument is not passed on; every other argument goes to the block
			// unchanged.
			return new CheckObjectPropertyDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Static field initializers run in textual order, so this is set before Instance below
		/// runs the constructor that reads it; moving Instance above this field would hand the base
		/// constructor a null element.
		/// </summary>
		private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Object", "Check Property",
			120, 4, string.Empty, "Use this block if you want to compare the value of an object property. An object can for example be an opacity value of an effect or the master fader.",
			true, true);

		#endregion

		#region Public properties

		public static CheckObjectPropertyDesignTimeBlockFactory Instance = new CheckObjectPropertyDesignTimeBlockFactory();

		#endregion
	}

	#endregion
}
