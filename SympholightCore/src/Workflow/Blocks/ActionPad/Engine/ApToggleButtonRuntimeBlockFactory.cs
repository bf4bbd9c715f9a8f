/*
 * Builds runtime toggle-button blocks for a workflow, registering the factory under the
 * toggle-button block type through the base constructor. Runtime content and the design-time
 * workflow model are captured once at construction. Each creation call looks up the design-time
 * block by its id and hands its TargetId, with the shared runtime content, to the new runtime
 * block.
 */
namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    using Torverex.Content.Model;
    using SympholightCore.Workflow.Blocks.ActionPad.Model;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model;
    using System;

    internal sealed class ApToggleButtonRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly RuntimeContent _runtimeContent;
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;

        public ApToggleButtonRuntimeBlockFactory(
            RuntimeContent runtimeContent,
            IDesignTimeWorkflowModel designTimeWorkflow)
            : base ( ApToggleButtonBlock.Type )
        {

            _runtimeContent = runtimeContent;
            _designTimeWorkflow = designTimeWorkflow;
        }

        internal override RuntimeBlock CreateRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentificator,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
        {
            ApToggleButtonRuntimeBlock block = null;
            // The design-time model is searched by the runtime block id, so both models must use
            // the same id for a block.
            var designTimeBlock = _designTimeWorkflow.FindBlockByBlockId(blockId);
            if (designTimeBlock != null)
            {
                block = new ApToggleButtonRuntimeBlock(
                    owner,
                    notifyInitialized,
                    _runtimeContent,
                    blockId,
                    designTimeBlockIdentificator,
                    scheduleMode,
                    scheduleInstance,
                    designTimeBlock.TargetId);
            }

            // Null is returned when no design-time block matches the id, so callers must handle a
            // missing block.
            return block;
        }
    }
}
