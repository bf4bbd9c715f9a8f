/*
 * Builds the push-button runtime block from its design-time block, with an empty target id meaning
 * Guid.Empty.
 */
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    public class DaliLineInputPushButtonRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;
        private readonly ExternalDaliManager _externalDaliManager;
        internal DaliLineInputPushButtonRuntimeBlockFactory(IDesignTimeWorkflowModel designTimeWorkflow, ExternalDaliManager externalDaliManager)
            : base(DaliLineInputPushButtonBlock.Type)
        {
            _externalDaliManager = externalDaliManager;
            _designTimeWorkflow = designTimeWorkflow;
        }

        /// <summary>
        /// Returns null when no block has this id. A block found under the id that isn't a
        /// push-button design-time block makes the cast throw InvalidCastException. A non-empty
        /// target id that isn't in Guid format makes new Guid throw.
        /// </summary>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            DaliLineInputPushButtonRuntimeBlock block = null;
            DaliLineInputPushButtonDesignTimeBlock designTimeBlock = (DaliLineInputPushButtonDesignTimeBlock)_designTimeWorkflow.FindBlockByBlockId(blockId);
            if (designTimeBlock != null)
            {
                Guid targetId = string.IsNullOrEmpty(designTimeBlock.TargetId) ? Guid.Empty : new Guid(designTimeBlock.TargetId);
                block = new DaliLineInputPushButtonRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetId, _externalDaliManager);
            }

            return block;
        }
    }
}
