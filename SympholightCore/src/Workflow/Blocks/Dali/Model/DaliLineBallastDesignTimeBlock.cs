/*
 * Design-time model of the DALI ballast line block; it only forwards its arguments, the block type
 * and a fixed 80d to TargetBasedDesignTimeBlock.
 */
namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    using System;
    using Workflow.Model;

    internal class DaliLineBallastDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        /// <summary>
        /// Unlike the light sensor block, it takes the block type from its caller and passes no
        /// hardware id.
        /// </summary>
        internal DaliLineBallastDesignTimeBlock(
            IDesignTimeWorkflowModel owner, 
            IBlockType type, 
            string targetId, 
            double posX, 
            double posY, 
            Guid tabView, 
            Guid blockId, 
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance
            )
            : base(owner, 
                  type, 
                  targetId,  
                  posX,
                  posY, 
                  tabView, 
                  blockId, 
                  scheduleMode,
                  scheduleInstance,
                  80d)
        {
        }
    }
}
