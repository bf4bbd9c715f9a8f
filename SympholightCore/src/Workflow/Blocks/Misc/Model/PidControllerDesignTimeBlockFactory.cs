/*
 * Registers the PID controller block in the block catalogue under the "Process" group with its
 * display name and help text, and creates its design-time model. CreateDesignTimeBlock passes the
 * owner, position, tab view, block id, schedule mode and schedule instance straight to a new
 * PidControllerDesignTimeBlock. CreatesInstanceBasedBlocks returns false, and Instance holds one
 * shared factory.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	internal class PidControllerDesignTimeBlockFactory : DesignTimeBlockFactory
	{
		private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Process", "Measure Compare Adjust (PID)", 70, 4, string.Empty,
			"Use this block if you want to realize a continuous control loop (for example adjust the fixture light level to a certain sensor target value, e.g. in Daylight Harvesting scenarios)",
			true, true, false);

		public PidControllerDesignTimeBlockFactory() : base(PidControllerBlock.Type, _hierarchyElement)
		{
		}

		internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance)
		{
			return new PidControllerDesignTimeBlock(owner, posX, posY, tabView, blockId, mode, scheduleInstance);
		}

		public override bool CreatesInstanceBasedBlocks => false;

		/// <summary>
		/// The singleton instance of this block factory class
		/// </summary>
		public static PidControllerDesignTimeBlockFactory Instance = new PidControllerDesignTimeBlockFactory();
	}
}
