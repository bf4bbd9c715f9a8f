using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Creates moving average design-time blocks; it registers them under "Process" in the block
    /// hierarchy.
    /// </summary>
    internal sealed class MovingAverageDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Process", "Moving Average", 70, 5, string.Empty,
            "Use this block to smooth a value, e.g. a sensor value, by averaging it over its last values or over a time span.");

        private MovingAverageDesignTimeBlockFactory() : base(MovingAverageBlock.Type, _hierarchyElement)
        {
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance)
        {
            return new EventTriggeredDesignTimeBlock(owner, MovingAverageBlock.Type, posX, posY, tabView, blockId, mode, scheduleInstance);
        }

        /// <summary>
        /// Every placed block is independent, not tied to a target.
        /// </summary>
        public override bool CreatesInstanceBasedBlocks => false;

        /// <summary>
        /// The singleton instance of this block factory class
        /// </summary>
        public static MovingAverageDesignTimeBlockFactory Instance = new MovingAverageDesignTimeBlockFactory();
    }
}
