/*
 * Creates page navigation runtime blocks. It looks up the design-time block by id to supply its
 * TargetId and returns null when the id is unknown. Every created block shares the runtime content
 * given to this factory.
 */
using System;
using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    internal sealed class ApPageNavigationRuntimeBlockFactory : RuntimeBlockFactory
    {
        #region members

        private readonly RuntimeContent _runtimeContent;
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;

        #endregion // members

        #region constructor/destructor

        public ApPageNavigationRuntimeBlockFactory(RuntimeContent runtimeContent, IDesignTimeWorkflowModel designTimeWorkflow)
            : base(ApPageNavigationBlock.Type)
        {
            _runtimeContent = runtimeContent;
            _designTimeWorkflow = designTimeWorkflow;
        }

        #endregion // constructor/destructor

        #region protected Methods

        /// <summary>
        /// Unlike the label factory, this one passes no show-file or engine services, because the
        /// navigation block does not take them.
        /// </summary>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            ApPageNavigationRuntimeBlock result = null;

            var designTimeBlock = _designTimeWorkflow.FindBlockByBlockId(blockId);
            if (designTimeBlock != null)
            {
                result = new ApPageNavigationRuntimeBlock(owner, notifyInitialized, _runtimeContent, blockId, designTimeBlockIdentificator, designTimeBlock.TargetId, scheduleMode, scheduleInstance);
            }

            return result;
        }

        #endregion // protected Methods
    }
}
