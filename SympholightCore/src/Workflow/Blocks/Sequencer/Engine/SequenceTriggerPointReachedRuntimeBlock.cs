using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Sequencer.Engine;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Blocks.Sequencer.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Sequencer.Engine
{
    /// <summary>
    /// A RuntimeBlock instance represents a workflow block and performs the desired operations on invocation.
    /// </summary>
    sealed class SequenceTriggerPointReachedRuntimeBlock : ContentBasedRuntimeBlock<SequenceTriggerPointImpl>
    {
        /// <summary>
        /// Receives the hit count reported with each trigger event, written before the event fires.
        /// </summary>
        private readonly RuntimeDataPort<long> _portTriggerPointHitCount;
        private readonly RuntimeEventOutPort _portTriggerPointReached;
        
        public SequenceTriggerPointReachedRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, RuntimeContent runtimeContent,
            Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, string targetId)
            : base(owner, notifyInitialized, SequenceTriggerPointReachedBlock.Type, runtimeContent, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _portTriggerPointHitCount = GetPort(SequenceTriggerPointReachedBlock.TriggerPointHitCount);
            _portTriggerPointReached = (RuntimeEventOutPort) GetPort(SequenceTriggerPointReachedBlock.TriggerPointReached);

            // The target content object may not be resolved yet; OnContentObjectChanged attaches
            // the handler once it appears.
            var currentObject = RuntimeContentObject;
            if (currentObject != null)
            {
                currentObject.SequenceTriggerPointReached += HandleSequenceTriggerPointReached;
            }
        }

        /// <summary>
        /// Called when an object is about to be disposed
        /// </summary>
        protected override void OnDestroy()
        {
            var currentObject = RuntimeContentObject;
            if (currentObject != null)
            {
                currentObject.SequenceTriggerPointReached -= HandleSequenceTriggerPointReached;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Moves the handler from the old target to the new one so only the current trigger point
        /// can fire this block.
        /// </summary>
        protected override void OnContentObjectChanged(SequenceTriggerPointImpl oldObject, SequenceTriggerPointImpl newObject)
        {
            base.OnContentObjectChanged(oldObject, newObject);

            if (oldObject != null)
            {
                oldObject.SequenceTriggerPointReached -= HandleSequenceTriggerPointReached;
            }

            if (newObject != null)
            {
                newObject.SequenceTriggerPointReached += HandleSequenceTriggerPointReached;
            }
        }
        
        /// <summary>
        /// Runs this runtime block.
        /// </summary>
        /// <param name="initiator">The object that initiated the invocation.</param>
        /// <param name="initiatorDescriptor">The descriptor representing the invocation type and used to invoke.</param>
        /// <param name="remoteInitiator">The runtime port through which the invocation was routed.</param>
        /// <param name="waitingForBlocks">In the case that the runtime could not be performed because some other dependencies must be met first, this property returns the runtime block instances on which this limitation depends, null otherwise.</param>
        /// <param name="blockRequestedReschedule">This boolean flag indicates that the runtime block is requesting for reschedule after this execution.</param>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            // All output is driven by the trigger point event, so running the block never waits
            // and has no effect.
            waitingForBlocks = null;

            // intentionally empty here

            return true;
        }
        
        private void HandleSequenceTriggerPointReached(object sender, SequenceTriggerPointReachedEventArgs e)
        {
            // The hit count is set before firing so blocks reacting to the event read the current
            // count.
            _portTriggerPointHitCount.SetValueFromOwner(this, e.HitCount);

            _portTriggerPointReached.FireEvent();
        }

    }
}
