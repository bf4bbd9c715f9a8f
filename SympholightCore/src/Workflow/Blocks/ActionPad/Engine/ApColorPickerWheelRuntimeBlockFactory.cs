/*
 * Builds runtime color picker wheel blocks for a workflow. The factory is keyed to
 * ApColorPickerWheelBlock.Type and keeps the runtime content and design-time workflow it was
 * given. For each requested block id it looks up the design-time block and hands that block's
 * TargetId to the new ApColorPickerWheelRuntimeBlock.
 */
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Engine;
using Torverex.Content.Model;
using System;

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    internal sealed class ApColorPickerWheelRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly RuntimeContent _runtimeContent;
        private readonly SympholightCore.Workflow.Model.IDesignTimeWorkflowModel _designTimeWorkflow;

        public ApColorPickerWheelRuntimeBlockFactory(RuntimeContent runtimeContent, SympholightCore.Workflow.Model.IDesignTimeWorkflowModel designTimeWorkflow) : base(ApColorPickerWheelBlock.Type)
        {
            _runtimeContent = runtimeContent;
            _designTimeWorkflow = designTimeWorkflow;
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, SympholightCore.Workflow.Model.WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            ApColorPickerWheelRuntimeBlock apTextValueRuntimeBlock = null;
            var datablock = _designTimeWorkflow.FindBlockByBlockId(blockId);
            // When the design-time workflow has no block with this id, no runtime block is built
            // and the caller receives null.
            if (datablock != null)
            {
                apTextValueRuntimeBlock = new ApColorPickerWheelRuntimeBlock(owner, notifyInitialized, _runtimeContent, blockId, designTimeBlockIdentificator, datablock.TargetId, scheduleMode, scheduleInstance);
            }
            return apTextValueRuntimeBlock;
        }
    }
}
