/*
 * Design-time block for the text label type. Like the other ActionPad design-time blocks here, it
 * passes its arguments straight to TargetBasedDesignTimeBlock with the extra constant 80d.
 */
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    class ApLabelDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        public ApLabelDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId, double posX, double posY, System.Guid tabView, System.Guid blockId, WorkflowScheduleModes scheduleMode, System.Guid scheduleInstance)
            : base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
        }
    }
}
