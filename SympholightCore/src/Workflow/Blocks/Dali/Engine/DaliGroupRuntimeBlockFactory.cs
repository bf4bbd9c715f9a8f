/*
 * Creates the runtime side of a DALI group block from its design-time counterpart. The factory
 * keeps the design-time workflow and the shared ExternalDaliManager from its constructor. For each
 * requested block id it looks up the design-time block, turns its target id string into a Guid and
 * builds a DaliGroupRuntimeBlock with that target and the manager.
 */
using System;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    internal sealed class DaliGroupRuntimeBlockFactory : RuntimeBlockFactory
    {
        #region Private Fields

        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;
        private readonly ExternalDaliManager _externalDaliManager;

        #endregion

        #region Constructor(s)

        public DaliGroupRuntimeBlockFactory(IDesignTimeWorkflowModel designTimeWorkflow, ExternalDaliManager externalDaliManager) : base(DaliGroupBlock.Type)
        {
            // Both dependencies are required. A null argument throws an exception carrying the
            // parameter name, so the factory never holds a null dependency.
            if (designTimeWorkflow == null) throw new ArgumentException("designTimeWorkflow");
            if (externalDaliManager == null) throw new ArgumentException("externalDaliManager");

            _designTimeWorkflow = designTimeWorkflow;
            _externalDaliManager = externalDaliManager;
        }

        #endregion

        #region Implementation of IRuntimeBlockFactory

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            DaliGroupRuntimeBlock runtimeBlock = null;
            // The "as" cast yields null both when no block has this id and when the block is of
            // another type. In either case the method returns null instead of throwing.
            var block = _designTimeWorkflow.FindBlockByBlockId(blockId) as DaliGroupDesignTimeBlock;
            if (block != null)
            {
                // A null or empty TargetId means no target (Guid.Empty). A non-empty string that
                // is not a valid Guid makes the Guid constructor throw a FormatException here.
                var targetGuid = string.IsNullOrEmpty(block.TargetId) ? Guid.Empty : new Guid(block.TargetId);
                runtimeBlock = new DaliGroupRuntimeBlock(owner, notifyInitialized, _externalDaliManager, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetGuid);
            }

            return runtimeBlock;
        }

        #endregion
    }
}
