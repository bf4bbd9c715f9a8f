using System;

using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// <see cref="DesignTimeBlock" /> for writing to the log output.
    /// </summary>
    internal sealed class LogTextDesignTimeBlock : DesignTimeBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogTextDesignTimeBlock" /> class.
        /// </summary>
        /// <param name="owner">The <see cref="DesignTimeBlock" />'s owner.</param>
        /// <param name="posX">The block's X position.</param>
        /// <param name="posY">The block's Y position.</param>
        /// <param name="tabView">The ID of the tab the block belongs to.</param>
        /// <param name="blockId">The id of this block instance.</param>
        /// <param name="scheduleMode">A value indicating by what means the block was scheduled.</param>
        /// <param name="scheduleInstance">The schedule instance id.</param>
        public LogTextDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, LogTextBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance)
        {
        }
    }
}
