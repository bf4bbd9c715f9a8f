/*
 * Builds the runtime block for a password-text control. It looks up the design-time block by id
 * and, when that block is found, creates the runtime block with its target id. The shared runtime
 * content, show file manager and engine core it was given are passed along. The factory keeps no
 * per-block state between calls.
 */
using System;
using Torverex.Base.Logging;
using Torverex.Base.Timing;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using Torverex.Contracts.Internal.Engine;
using SympholightCore.Workflow.Engine;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.Workflow.Model;
using Torverex.Content.Model;


namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    internal sealed class ApPasswordTextRuntimeBlockFactory : RuntimeBlockFactory 
    {
        /// <summary>
        /// These four dependencies are stored once and handed unchanged to each block created. The
        /// runtime block subscribes to events on the show file manager and engine core, and
        /// unsubscribes when it is destroyed.
        /// </summary>
        private readonly RuntimeContent _runtimeContent;
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;
        private readonly IShowFileManager _showFileManager;
        private readonly IEngineCoreInternal _engineCore;

        /// <summary>
        /// The base constructor receives ApPasswordTextBlock.Type, which ties this factory to that
        /// block type.
        /// </summary>
        public ApPasswordTextRuntimeBlockFactory(RuntimeContent runtimeContent, IDesignTimeWorkflowModel designTimeWorkflow, IShowFileManager showFileManager, IEngineCoreInternal engineCore)
            : base(ApPasswordTextBlock.Type)
        {
            _runtimeContent = runtimeContent;
            _designTimeWorkflow = designTimeWorkflow;
            _showFileManager = showFileManager;
            _engineCore = engineCore;
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // Returns null when the design-time workflow has no block with this id, so callers
            // must handle a missing block.
            ApPasswordTextRuntimeBlock result = null;
            var apPasswordTextBlock = _designTimeWorkflow.FindBlockByBlockId(blockId);
            if (apPasswordTextBlock != null)
            {
                // The target id is taken from the design-time block, which binds this runtime
                // block to its touch-panel control.
                result = new ApPasswordTextRuntimeBlock(owner, notifyInitialized, _runtimeContent,
                    blockId, designTimeBlockIdentificator, _showFileManager, _engineCore, apPasswordTextBlock.TargetId, scheduleMode, scheduleInstance);
            }
            return result;
        }
    }
}
