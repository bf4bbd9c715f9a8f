/*
 * Creates EventToValueRuntimeBlock instances for the EventToValueBlock type. Callers go through
 * the shared Instance because the constructor is private. CreateRuntimeBlock forwards its
 * arguments unchanged, and the factory keeps no state.
 */
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class EventToValueRuntimeBlockFactory : RuntimeBlockFactory
    {
        public static EventToValueRuntimeBlockFactory Instance =
            new EventToValueRuntimeBlockFactory();

        private EventToValueRuntimeBlockFactory()
            : base(EventToValueBlock.Type)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentificator,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new EventToValueRuntimeBlock(
                owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }
    }
}
