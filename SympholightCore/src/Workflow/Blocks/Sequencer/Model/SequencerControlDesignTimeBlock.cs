/*
 * Design-time block for the generic sequencer control, always built with
 * SequencerControlBlock.Type.
 */
namespace SympholightCore.Workflow.Blocks.Sequencer.Model
{
    using Torverex.Content.Model;
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Model;
    using System;

    /// <summary>
    /// Represents a <see cref="IDesignTimeBlock"/> for <see cref="SequencerControlBlock"/> instances
    /// </summary>
    internal sealed class SequencerControlDesignTimeBlock : DesignTimeBlock
    {
        /// <summary>
        /// Derives from the plain DesignTimeBlock and takes no target id, so the block is not bound
        /// to any single content item.
        /// </summary>
        public SequencerControlDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, SequencerControlBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
        }
    }
}
