/*
 * Builds the occupancy-sensor runtime block from its design-time block, with an empty target id
 * meaning Guid.Empty.
 */
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    public class DaliLineInputOccupancyRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;
        private readonly ExternalDaliManager _externalDaliManager;

        internal DaliLineInputOccupancyRuntimeBlockFactory(IDesignTimeWorkflowModel designTimeWorkflow, ExternalDaliManager externalDaliManager)
            : base(DaliLineInputOccupancyBlock.Type)
        {
            _externalDaliManager = externalDaliManager;
            _designTimeWorkflow = designTimeWorkflow;
        }

        /// <summary>
        /// Returns null when no block has this id. A block found under the id that isn't an
        /// occupancy design-time block makes the cast throw InvalidCastException. A non-empty
        /// target id that isn't in Guid format makes new Guid throw.
        /// </summary>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            DaliLineInputOccupancyRuntimeBlock block = null;
            DaliLineInputOccupancyDesignTimeBlock designTimeBlock = (DaliLineInputOccupancyDesignTimeBlock)_designTimeWorkflow.FindBlockByBlockId(blockId);
            if (designTimeBlock != null)
            {
                Guid targetId = string.IsNullOrEmpty(designTimeBlock.TargetId) ? Guid.Empty : new Guid(designTimeBlock.TargetId);
                block = new DaliLineInputOccupancyRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetId, _externalDaliManager);
            }

            return block;
        }
    }
}
