/*
 * Creates EventFilterRuntimeBlock instances for the EventFilterBlock type and passes that type
 * explicitly to the block's constructor. A shared Instance exists, but the constructor is public,
 * so further factories can be built as well. The factory holds no state.
 */
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class EventFilterRuntimeBlockFactory : RuntimeBlockFactory
    {
        public static EventFilterRuntimeBlockFactory Instance =
            new EventFilterRuntimeBlockFactory();

        public EventFilterRuntimeBlockFactory()
            : base(EventFilterBlock.Type)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentificator,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new EventFilterRuntimeBlock(owner, notifyInitialized, EventFilterBlock.Type, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }
    }
}
