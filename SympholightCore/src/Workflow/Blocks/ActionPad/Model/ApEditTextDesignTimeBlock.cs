using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    /// <summary>
    ///     Description of the block's design time part.
    /// </summary>
    internal class ApEditTextDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        #region --- Construction ---

        /// <summary>
        ///     Constructs a new DesignTimeBlock of {ApEditText} class.
        /// </summary>
        /// <param name="owner">Owner of the block.</param>
        /// <param name="type">BlockType of the block.</param>
        /// <param name="targetId">Target id of the block.</param>
        /// <param name="posX">Horizontal position of the block.</param>
        /// <param name="posY">Vertical position of the block.</param>
        /// <param name="tabView">View where the block is placed on.</param>
        /// <param name="blockId">Id of the block.</param>
        /// <param name="scheduleMode">Schedule mode of the block.</param>
        /// <param name="scheduleInstance">Schedule instance of the block.</param>
        public ApEditTextDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            IBlockType type,
            string targetId,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
            : base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        { }

        #endregion --- Construction ---
    }
}
