/*
 * Applies values arriving on the advanced sequence block's data ports to the runtime content
 * object the block is bound to. The constructor fixes the block type to SequenceAdvancedBlock.Type
 * and forwards everything else to the content-based base class, which supplies
 * RuntimeContentObject. Each call to RunInternal looks at which port descriptor triggered it. It
 * then writes that port's current value to one property of the content: position, exclusion group,
 * priority, looping or start position.
 */
namespace SympholightCore.Workflow.Blocks.Sequencer.Engine
{
    using Torverex.Content.Model;
    using Torverex.OldRenderEngine.Sequencer.Engine;
    using SympholightCore.Workflow.Blocks.ContentModel.Engine;
    using SympholightCore.Workflow.Blocks.Sequencer.Model;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model;
    using System;
    using System.Collections.Generic;

    internal sealed class SequenceAdvancedRuntimeBlock : ContentBasedRuntimeBlock<SequenceImpl>
    {
        public SequenceAdvancedRuntimeBlock(RuntimeWorkflowModel owner,
                                    INotifyInitialized notifyInitialized,
                                    RuntimeContent runtimeContent,
                                    Guid blockId,
                                    Object designTimeBlockIdentifier,
                                    WorkflowScheduleModes scheduleMode,
                                    Guid scheduleInstance,
                                    String targetId)
            : base(owner, notifyInitialized, SequenceAdvancedBlock.Type, runtimeContent, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
        }

        /// <summary>
        /// Returns true whenever a content object exists, even if no port matched, and false when
        /// there is none. It never reports blocks to wait for.
        /// </summary>
        protected override bool RunInternal(object initiator,
                                            object initiatorDescriptor,
                                            RuntimePort remoteInitiator,
                                            out List<RuntimeBlock> waitingForBlocks,
                                            ref bool blockRequestedReschedule)
        {
            // Validate.
            var result = false;
            waitingForBlocks = null;

            var content = RuntimeContentObject;
            if (content != null)
            {
                result = true;

                if (initiator != null &&
                    initiatorDescriptor != null)
                {
                    // Descriptors are compared with reference equality because both sides are
                    // typed object, so only the shared static descriptor instances match. The cast
                    // below throws if the initiator is not a long data port.
                    if (initiatorDescriptor == SequenceAdvancedBlock.TimeCodeIn)
                    {
                        var tc = (RuntimeDataPort<long>)initiator;
                        // The port value is scaled by 1000 before it is stored, so an input of 5
                        // sets Position to 5000.
                        content.Position = tc.CurrentValue * 1000L;
                    }
                    else if (initiatorDescriptor == SequenceAdvancedBlock.MutexGroupIn)
                    {
                        var group = (RuntimeDataPort<long>)initiator;
                        // The long value is narrowed to int for the exclusion property, so values
                        // outside the int range do not arrive unchanged.
                        content.SetPropertyValue(Sequence.PropertyExcludeCollection, (int)group.CurrentValue);
                    }
                    else if (initiatorDescriptor == SequenceAdvancedBlock.PriorityIn)
                    {
                        var priority = (RuntimeDataPort<long>)initiator;
                        RuntimeContentObject.Priority = (int)priority.CurrentValue;
                    }
                    else if (initiatorDescriptor == SequenceAdvancedBlock.LoopIn)
                    {
                        var loop = (RuntimeDataPort<bool>)initiator;
                        content.IsLooping = loop.CurrentValue;
                    }
                    else if (initiatorDescriptor == SequenceAdvancedBlock.StartPosition)
                    {
                        var startPos = (RuntimeDataPort<long>)initiator;
                        RuntimeContentObject.StartPosition = startPos.CurrentValue * 1000L;
                    }
                }
            }

            return result;
        }
    }
}
