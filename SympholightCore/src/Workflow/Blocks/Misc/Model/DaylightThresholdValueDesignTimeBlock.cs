/*
 * Design-time form of the threshold block: it binds DaylightThresholdValueBlock.Type and passes
 * the caller's layout, identity and schedule values unchanged to the base block.
 */
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal class DaylightThresholdValueDesignTimeBlock : DesignTimeBlock
    {
        public DaylightThresholdValueDesignTimeBlock(IDesignTimeWorkflowModel owner, Double posX, Double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, DaylightThresholdValueBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
        }
    }
}
