/*
 * Builds the runtime block for the generic DALI line input from its design-time block. It converts
 * the stored target id string to a Guid, with an empty string meaning Guid.Empty, and always
 * creates the block with the generic block type.
 */
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    public class DaliLineInputGenericRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;
        private readonly ExternalDaliManager _externalDaliManager;

        internal DaliLineInputGenericRuntimeBlockFactory(IDesignTimeWorkflowModel designTimeWorkflow, ExternalDaliManager externalDaliManager)
            : base(DaliLineInputGenericBlock.Type)
        {
            _externalDaliManager = externalDaliManager;
            _designTimeWorkflow = designTimeWorkflow;
        }

        /// <summary>
        /// Returns null when no block has this id, or when the block found isn't a
        /// DaliLineInputGenericDesignTimeBlock. A non-empty target id that isn't in Guid format
        /// makes new Guid throw.
        /// </summary>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            DaliLineInputGenericRuntimeBlock block = null;
            if (_designTimeWorkflow.FindBlockByBlockId(blockId) is DaliLineInputGenericDesignTimeBlock designTimeBlock)
            {
                Guid targetId = string.IsNullOrEmpty(designTimeBlock.TargetId) ? Guid.Empty : new Guid(designTimeBlock.TargetId);
                block = new DaliLineInputGenericRuntimeBlock(owner, notifyInitialized, DaliLineInputGenericBlock.Type, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetId, _externalDaliManager);
            }

            return block;
        }
    }
}
