/*
 * Design-time block for the image type that adds nothing of its own: it forwards every constructor
 * argument to TargetBasedDesignTimeBlock and appends the constant 80d.
 */
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    class ApImageDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        public ApImageDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId, double posX, double posY, System.Guid tabView, System.Guid blockId, WorkflowScheduleModes scheduleMode, System.Guid scheduleInstance)
            : base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
        }
    }
}
