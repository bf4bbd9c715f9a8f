/*
 * Design-time block for the page navigation type. It adds no members and forwards each constructor
 * argument to TargetBasedDesignTimeBlock, appending the constant 80d that the other ActionPad
 * design-time blocks here also pass.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using System;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    class ApPageNavigationDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        public ApPageNavigationDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId, double posX, double posY, System.Guid tabView, System.Guid blockId, WorkflowScheduleModes scheduleMode, System.Guid scheduleInstance)
            : base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
        }
    }
}
