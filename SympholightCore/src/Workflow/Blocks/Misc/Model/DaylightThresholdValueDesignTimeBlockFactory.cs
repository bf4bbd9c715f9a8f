/*
 * Supplies threshold blocks to the designer: a shared factory lists the block under "Process" in
 * the palette hierarchy and creates a new DaylightThresholdValueDesignTimeBlock on each request.
 */
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal class DaylightThresholdValueDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        public DaylightThresholdValueDesignTimeBlockFactory() : base(DaylightThresholdValueBlock.Type, _hierarchyElement)
        {
        }

        public override Boolean CreatesInstanceBasedBlocks
        {
            get { return false; }
        }

        /// <summary>
        /// targetId is ignored, and mode is forwarded as the new block's schedule mode.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, String targetId, Double posX, Double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance)
        {
            return new DaylightThresholdValueDesignTimeBlock(owner, posX, posY, tabView, blockId, mode, scheduleInstance);
        }

        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            "Process",
            "Threshold",
            70,
            2,
            String.Empty,
            "Use this block if you want to turn off the light if the light sensor value is above a threshold level\r\n and to turn on the light if the sensor value is below.",
            true,
            true,
            false);

        /// <summary>
        /// Initialized after _hierarchyElement because static initializers run in declaration
        /// order, so the base constructor receives the built hierarchy element and not null.
        /// </summary>
        public static DaylightThresholdValueDesignTimeBlockFactory Instance = new DaylightThresholdValueDesignTimeBlockFactory();
    }
}
