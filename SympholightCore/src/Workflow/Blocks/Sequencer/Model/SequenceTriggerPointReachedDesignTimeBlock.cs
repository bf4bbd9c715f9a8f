/*
 * Design-time block for the trigger point block type. It is bound to a target by id through the
 * target-based base class and given the same fixed 80 as the other blocks.
 */
namespace SympholightCore.Workflow.Blocks.Sequencer.Model
{
    using Torverex.Content.Model;
    using SympholightCore.Workflow.Blocks.ContentModel.Model;
    using SympholightCore.Workflow.Model;
    using System;

    internal class SequenceTriggerPointReachedDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        public SequenceTriggerPointReachedDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) : base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
        }
    }
}
