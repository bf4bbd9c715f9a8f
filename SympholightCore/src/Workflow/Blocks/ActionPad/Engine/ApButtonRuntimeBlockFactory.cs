/*
 * Creates runtime blocks for ApButtonBlock.Type, which the constructor hands to the base factory,
 * by finding the design-time block with the given id and passing its TargetId and the shared
 * runtime content into a new ApButtonRuntimeBlock.
 */
using System;

using Torverex.Content.Model;

using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;


namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    internal sealed class ApButtonRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly RuntimeContent _runtimeContent;
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;

        public ApButtonRuntimeBlockFactory(RuntimeContent runtimeContent, IDesignTimeWorkflowModel designTimeWorkflow) 
            : base(ApButtonBlock.Type)
        {
            this._runtimeContent = runtimeContent;
            this._designTimeWorkflow = designTimeWorkflow;
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            ApButtonRuntimeBlock runtimeBlock = null;

            // The lookup uses blockId; designTimeBlockIdentificator is only forwarded.
            IDesignTimeBlock designTimeBlock = this._designTimeWorkflow.FindBlockByBlockId(blockId);

            if (designTimeBlock != null)
            {
                runtimeBlock = new ApButtonRuntimeBlock(owner, notifyInitialized, this._runtimeContent, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, designTimeBlock.TargetId);
            }

            // Stays null when the design-time workflow has no block with this id, so callers must
            // handle a null result.
            return runtimeBlock;
        }
    }
}
