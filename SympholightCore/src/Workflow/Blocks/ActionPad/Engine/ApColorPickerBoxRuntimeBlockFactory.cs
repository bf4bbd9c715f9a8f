/*
 * Creates ApColorPickerBox runtime blocks for a workflow: each request looks up the matching
 * design-time block by its id, and that block's TargetId is passed into the new runtime block
 * together with the RuntimeContent given at construction.
 */
using System;
using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    internal sealed class ApColorPickerBoxRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly RuntimeContent _runtimeContent;
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;

        public ApColorPickerBoxRuntimeBlockFactory(
            RuntimeContent runtimeContent, 
            IDesignTimeWorkflowModel designTimeWorkflow) 
            : base(ApColorPickerBoxBlock.Type)
        {
            _runtimeContent = runtimeContent;
            _designTimeWorkflow = designTimeWorkflow;
        }

        /// <summary>
        /// Returns null when the design-time workflow has no block with this blockId, so callers
        /// must allow for a missing result.
        /// </summary>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            ApColorPickerBoxRuntimeBlock result = null;

            IDesignTimeBlock designTimeBlock = _designTimeWorkflow.FindBlockByBlockId(blockId);
            if (designTimeBlock != null)
            {
                // Every block this factory creates gets the same _runtimeContent reference.
                result = new ApColorPickerBoxRuntimeBlock(owner, notifyInitialized, _runtimeContent, blockId, designTimeBlockIdentificator, designTimeBlock.TargetId, scheduleMode, scheduleInstance);
            }

            return result;
        }
    }
}
