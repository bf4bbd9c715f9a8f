/*
 * Factory that registers the time fade block type under a "Process" / "Fade" hierarchy entry and
 * builds a TimeFadeDesignTimeBlock for each placement, passing through position, tab, id and
 * schedule values; the targetId argument is not used.
 */
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Blocks;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal class TimeFadeDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        public TimeFadeDesignTimeBlockFactory():base(TimeFadeBlock.Type, _hierarchyElement) { }

        public override Boolean CreatesInstanceBasedBlocks
        {
            get { return false; }
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, String targetId, Double posX, Double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance)
        {
            return new TimeFadeDesignTimeBlock(owner, TimeFadeBlock.Type, posX, posY, tabView, blockId, mode, scheduleInstance);
        }

        /// <summary>
        /// This field is static, so it is set before the base constructor call reads it.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Process", "Fade", 10, 4, String.Empty, "Use this block to fade between two values.");
    }
}
