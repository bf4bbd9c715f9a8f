using System;
using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.Sequencer.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Sequencer.Engine
{
    /// <summary>
    /// A RuntimeBlockFactory instance creates new RuntimeBlock instances.
    /// </summary>
    sealed class SequenceTriggerPointReachedRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly RuntimeContent _runtimeContent;
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;

        public SequenceTriggerPointReachedRuntimeBlockFactory(RuntimeContent runtimeContent, IDesignTimeWorkflowModel designTimeWorkflow)
            : base(SequenceTriggerPointReachedBlock.Type)
        {
            _runtimeContent = runtimeContent;
            _designTimeWorkflow = designTimeWorkflow;
        }
        
        /// <summary>
        /// Creates a new runtime block instance.
        /// </summary>
        /// <param name="owner">The runtime workflow model that will own the runtime block and be owned by it.</param>
        /// <param name="notifyInitialized">The object whose <see cref="Initialize"/> method will be invoked by the newly created runtime block when it has been initialized.</param>
        /// <param name="blockId">The id of the design time block that the runtime block will represent.</param>
        /// <param name="designTimeBlockIdentificator">The key the runtime model uses to identify the object representing the design time block.</param>
        /// <param name="scheduleMode">The schedule mode according to which the runtime block will be executed</param>
        /// <param name="scheduleInstance">If the <paramref name="scheduleMode"/> is set to <see cref="WorkflowScheduleModes.RunOncePerRuntimeContentObject"/>, this value must be the identifier of the runtime content object used by the runtime block.</param>
        /// <returns>The new runtime block instance.</returns>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            SequenceTriggerPointReachedRuntimeBlock runtimeBlock = null;
            // Without a matching design-time block no target is known, and null is returned
            // instead of a block.
            IDesignTimeBlock block = _designTimeWorkflow.FindBlockByBlockId(blockId);
            if (block != null)
            {
                // The design-time block's target id selects which trigger point this runtime block
                // listens to.
                runtimeBlock = new SequenceTriggerPointReachedRuntimeBlock(owner, notifyInitialized, _runtimeContent, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, block.TargetId);
            }

            return runtimeBlock;
        }
    }
}
