/*
 * Design-time block for the DALI push-button line input, bound to a target id. It adds nothing to
 * its base class except passing the fixed value 80 as the last constructor argument.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
  internal class DaliLineInputPushButtonDesignTimeBlock : TargetBasedDesignTimeBlock
  {
    internal DaliLineInputPushButtonDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId,
        double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode,
        Guid scheduleInstance) : base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode,
        scheduleInstance, 80d)
    {
    }
  }
}
