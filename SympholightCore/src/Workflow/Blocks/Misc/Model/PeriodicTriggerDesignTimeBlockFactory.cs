/*
 * Single shared factory that lists the periodic trigger under "Trigger" and creates a
 * PeriodicTriggerDesignTimeBlock for each request.
 */
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class PeriodicTriggerDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private static readonly HierarchyElement _hierarchyElement = new(
            "Trigger",
            "Periodic Trigger",
            10, 6,
            string.Empty,
            "Use this block to trigger actions periodically, e.g. to execute a script periodically.",
            true, true, false);
        /// <summary>
        /// The constructor is private, so Instance is the only factory object.
        /// </summary>
        private PeriodicTriggerDesignTimeBlockFactory()
            : base(PeriodicTriggerBlock.Type, _hierarchyElement) { }

        public override bool CreatesInstanceBasedBlocks => false;

        /// <summary>
        /// Created once when the class is initialized, together with the hierarchy entry it uses.
        /// </summary>
        public static PeriodicTriggerDesignTimeBlockFactory Instance = new();

        internal override IDesignTimeBlock
            CreateDesignTimeBlock(IDesignTimeWorkflowModel owner,
                      string targetId,
                      double posX,
                      double posY,
                      Guid tabView,
                      Guid blockId,
                      WorkflowScheduleModes scheduleMode,
                      Guid scheduleInstance)
        {
            // targetId and the position and schedule values are passed straight to the block
            // constructor, except targetId, which is not used.
            return new PeriodicTriggerDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
