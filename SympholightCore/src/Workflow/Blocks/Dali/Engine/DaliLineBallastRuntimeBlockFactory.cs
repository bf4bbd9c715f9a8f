/*
 * Builds ballast runtime blocks from their design-time counterparts. CreateRuntimeBlock finds the
 * design-time block by id, turns its target id into a GUID, and hands it with the shared DALI
 * manager to the runtime block's constructor.
 */
using System;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    internal class DaliLineBallastRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;

        private readonly ExternalDaliManager _externalDaliManager;

        internal DaliLineBallastRuntimeBlockFactory(IDesignTimeWorkflowModel designTimeWorkflow,
            ExternalDaliManager externalDaliManager)
            : base(Model.DaliLineBallastBlock.Type)
        {
            _externalDaliManager = externalDaliManager;
            _designTimeWorkflow = designTimeWorkflow;
        }

        /// <summary>
        /// Returns null when no block with this id exists or the block found is not a ballast
        /// design-time block. An empty target id becomes Guid.Empty, while a non-empty string that
        /// is not a GUID makes the Guid constructor throw.
        /// </summary>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            DaliLineBallastRuntimeBlock rtDaliBallast = null;
            // Get the DesignTime block to be able to read and get the Parameter configured
            Model.DaliLineBallastDesignTimeBlock designtimeBlock = _designTimeWorkflow.FindBlockByBlockId(blockId) as Model.DaliLineBallastDesignTimeBlock;
            if (designtimeBlock != null)
            {
                Guid targetId = string.IsNullOrEmpty(designtimeBlock.TargetId) ? Guid.Empty : new Guid(designtimeBlock.TargetId);
                // Creation of the runtime block
                rtDaliBallast = new DaliLineBallastRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator,
                    scheduleMode, scheduleInstance, targetId, _externalDaliManager);
            }

            return rtDaliBallast;
        }
    }
}
