/*
 * Design-time form of the "Control Sequence" block. It adds nothing of its own and forwards all
 * arguments to TargetBasedDesignTimeBlock, plus the constant 80.0.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Sequencer.Model
{
    internal class SequenceBasicDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        public SequenceBasicDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80.0)
        {
        }
    }
}
