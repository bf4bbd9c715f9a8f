/*
 * Design-time block for the fader type. It defines nothing itself and forwards its arguments,
 * including the schedule mode named mode here, to TargetBasedDesignTimeBlock along with the
 * constant 80d.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    class ApSliderDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        public ApSliderDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId, double posX, double posY, System.Guid tabView, System.Guid blockId, WorkflowScheduleModes mode, System.Guid scheduleInstance)
            : base(owner, type, targetId, posX, posY, tabView, blockId, mode, scheduleInstance, 80d)
        {
        }
    }
}
