/*
 * Creates label runtime blocks for the label block type. It hands each block the shared runtime
 * content and the show-file and engine services whose events the block subscribes to.
 * CreateRuntimeBlock looks up the design-time block by id to obtain its TargetId for the
 * content-based base class, and returns null when no design-time block has that id.
 */
using System;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    internal sealed class ApLabelRuntimeBlockFactory : RuntimeBlockFactory
    {
        #region members

        /// <summary>
        /// One instance, shared by every block this factory creates.
        /// </summary>
        private readonly RuntimeContent _runtimeContent;
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;
        private readonly IShowFileManager _showFileManager;
        private readonly IEngineCoreInternal _engineCore;

        #endregion // members

        #region constructor/destructor

        public ApLabelRuntimeBlockFactory(RuntimeContent runtimeContent, IDesignTimeWorkflowModel designTimeWorkflow, IShowFileManager showFileManager, IEngineCoreInternal engineCore)
            : base(ApLabelBlock.Type)
        {
            _runtimeContent = runtimeContent;
            _designTimeWorkflow = designTimeWorkflow;
            _showFileManager = showFileManager;
            _engineCore = engineCore;
        }

        #endregion // constructor/destructor

        #region protected Methods

        /// <summary>
        /// blockId is the only lookup key; designTimeBlockIdentificator is passed through
        /// unchanged. A null result means no runtime block exists for this id.
        /// </summary>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            ApLabelRuntimeBlock result = null;

            var designTimeBlock = _designTimeWorkflow.FindBlockByBlockId(blockId);
            if (designTimeBlock != null)
            {
                result = new ApLabelRuntimeBlock(owner, notifyInitialized, _runtimeContent, blockId, designTimeBlockIdentificator, _showFileManager, _engineCore, designTimeBlock.TargetId, scheduleMode, scheduleInstance);
            }

            return result;
        }

        #endregion // protected Methods
    }
}
