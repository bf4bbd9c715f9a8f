/*
 * Forwards whatever arrives at the block's input to its single output. When the block has a port
 * named "DataOutPort", a run copies the initiating data port's current value to it. Otherwise, if
 * it has "EventOutPort", the run fires that event.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Engine;
    using System;
    using System.Collections.Generic;

    internal sealed class MergerRuntimeBlock : RuntimeBlock
    {
        public MergerRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, SympholightCore.Workflow.Model.WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, MergerBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            bool result = false;

            waitingForBlocks = null;


            // Port names decide which variant runs, and the data check comes first; a block with
            // neither port returns false.
            if (GetPort("DataOutPort") is RuntimeDataPort dataOutPort)
            {
                result = true;
                // In the data variant the initiator must be a RuntimeDataPort, or this cast throws
                // InvalidCastException.
                RuntimeDataPort dataInPort = (RuntimeDataPort)initiator;
                dataOutPort.SetValueFromOwner(this, dataInPort.CurrentValue);
            }
            else if (GetPort("EventOutPort") is RuntimeEventOutPort eventOutPort)
            {
                result = true;
                eventOutPort.FireEvent();
            }

            return result;
        }
    }
}
