/*
 * Provides one shared factory for the Multi Delay block, listed under the Process hierarchy entry.
 * The constructor is private, so callers reach the factory through Instance. Each
 * CreateDesignTimeBlock call returns a new MultiDelayDesignTimeBlock with the given position, ids
 * and schedule settings. The targetId argument is not used.
 */
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	internal sealed class MultiDelayDesignTimeBlockFactory : DesignTimeBlockFactory
	{
		private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
			"Process", 
			"Multi Delay", 
			70, 
			12, 
			string.Empty,
			"Use this block to react on an event a certain time after it has been triggered. Multiple delays can be specified.",
			true,
			true,
			false);

		public static MultiDelayDesignTimeBlockFactory Instance = new MultiDelayDesignTimeBlockFactory();

		private MultiDelayDesignTimeBlockFactory()
			: base(MultiDelayBlock.Type, _hierarchyElement)
		{
		}

		public override bool CreatesInstanceBasedBlocks => false;

		internal override IDesignTimeBlock CreateDesignTimeBlock(
			IDesignTimeWorkflowModel owner, 
			String targetId, 
			double posX, 
			double posY, 
			Guid tabView,
			Guid blockId, 
			WorkflowScheduleModes scheduleMode, 
			Guid scheduleInstance)
		{
			return new MultiDelayDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
		}
	}
}
