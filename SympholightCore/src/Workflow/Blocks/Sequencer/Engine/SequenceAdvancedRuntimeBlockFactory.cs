/*
 * Creates runtime instances of the advanced sequence block. Each instance is paired with the
 * shared runtime content and the target id of its design-time counterpart. The factory registers
 * for SequenceAdvancedBlock.Type and keeps the runtime content and design-time workflow it was
 * built with.
 */
namespace SympholightCore.Workflow.Blocks.Sequencer.Engine
{
    using Torverex.Content.Model;
    using SympholightCore.Workflow.Blocks.Sequencer.Model;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model;
    using System;

    internal sealed class SequenceAdvancedRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly RuntimeContent _runtimeContent;
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;

        public SequenceAdvancedRuntimeBlockFactory(RuntimeContent runtimeContent, IDesignTimeWorkflowModel designTimeWorkflow)
            : base(SequenceAdvancedBlock.Type)
        {
            _runtimeContent = runtimeContent;
            _designTimeWorkflow = designTimeWorkflow;
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator,
                                                          WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            SequenceAdvancedRuntimeBlock runtimeBlock = null;

            // Looks up the design-time block by id. If none is found, no runtime block is built
            // and null is returned, so callers must handle a null result.
            var designTimeBlock = _designTimeWorkflow.FindBlockByBlockId(blockId);
            if (designTimeBlock != null)
            {
                runtimeBlock = new SequenceAdvancedRuntimeBlock(owner, notifyInitialized, _runtimeContent, blockId, designTimeBlockIdentificator, scheduleMode,
                                                                scheduleInstance, designTimeBlock.TargetId);
            }

            return runtimeBlock;
        }
    }
}
