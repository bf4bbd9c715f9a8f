/*
 * Passes an incoming event on to its output only while the block is initialized and enabled.
 * RunInternal fires EventOutPort when the run was started through EventInPort and both flags are
 * set. Any other initiator, or a disabled or uninitialized block, produces no event. The block
 * type comes in through the constructor, and an optional target id is forwarded to the base block.
 */
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class EventFilterRuntimeBlock : RuntimeBlock
    {
        public EventFilterRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            IBlockType type,
            System.Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode, System.Guid scheduleInstance,
            string targetId = null)
            : base(
                  owner,
                  notifyInitialized,
                  type,
                  blockId,
                  designTimeBlockIdentifier, scheduleMode, scheduleInstance,
                  targetId)
        {
        }

        protected override bool RunInternal(
            object initiator,
            object initiatorDescriptor,
            RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks,
            ref bool blockRequestedReschedule)
        {
            // An empty list, not null, is returned as the waiting set.
            waitingForBlocks = new List<RuntimeBlock>();

            // initiatorDescriptor is typed object, so this is a reference comparison with the
            // model's EventInPort descriptor.
            if (this.Initialized && this.Enabled && initiatorDescriptor == EventFilterBlock.EventInPort)
            {
                (this.GetPort(EventFilterBlock.EventOutPort) as RuntimeEventOutPort)?.FireEvent();
            }

            return true;
        }
    }
}
