/*
 * Design-time block for ToggleBlock.Type with no behaviour of its own; it only forwards its
 * arguments, the block type and the fixed value 80 to the base class.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class ToggleDesignTimeBlock : DesignTimeBlock
    {
        public ToggleDesignTimeBlock(IDesignTimeWorkflowModel owner, Double posX, Double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, ToggleBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
        }
    }
}
