/*
 * Builds runtime edit text blocks for a workflow. The factory is keyed to ApEditTextBlock.Type and
 * holds the runtime content, design-time workflow, show file manager and engine core it was given.
 * Each call looks up the design-time block by id and passes its TargetId, together with these
 * shared services, to a new ApEditTextRuntimeBlock.
 */
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Engine;
using System;
using WorkflowScheduleModes = SympholightCore.Workflow.Model.WorkflowScheduleModes;


namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    internal sealed class ApEditTextRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly RuntimeContent _runtimeContent;
        private readonly SympholightCore.Workflow.Model.IDesignTimeWorkflowModel _designTimeWorkflow;
        /// <summary>
        /// Passed to every block built here; each block subscribes to its FinishLoad event and
        /// removes that subscription in OnDestroy.
        /// </summary>
        private readonly IShowFileManager _showFileManager;
        /// <summary>
        /// Also shared by every block built here; each block subscribes to its Started event.
        /// </summary>
        private readonly IEngineCoreInternal _engineCore;

        public ApEditTextRuntimeBlockFactory(RuntimeContent runtimeContent, SympholightCore.Workflow.Model.IDesignTimeWorkflowModel designTimeWorkflow, IShowFileManager showFileManager, IEngineCoreInternal engineCore) : base(ApEditTextBlock.Type)
        {
            _runtimeContent = runtimeContent;
            _designTimeWorkflow = designTimeWorkflow;
            _showFileManager = showFileManager;
            _engineCore = engineCore;
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            ApEditTextRuntimeBlock apTextValueRuntimeBlock = null;
            var datablock = _designTimeWorkflow.FindBlockByBlockId(blockId);
            // A block id unknown to the design-time workflow yields null instead of a block.
            if (datablock != null)
            {
                apTextValueRuntimeBlock = new ApEditTextRuntimeBlock(owner, notifyInitialized, _runtimeContent, blockId, designTimeBlockIdentificator, _showFileManager, _engineCore, datablock.TargetId, scheduleMode, scheduleInstance);
            }
            return apTextValueRuntimeBlock;
        }
    }
}
