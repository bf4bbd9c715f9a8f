/*
 * Creates SingleDelayRuntimeBlock instances for the single-delay block type through the shared
 * static Instance; the constructor is private. No state is kept, and the optional targetId is
 * never passed, so blocks made here use the default.
 */
using System;

using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// <see cref="RuntimeBlockFactory"/> for <see cref="SingleDelayRuntimeBlock"/>s.
    /// </summary>
    sealed class SingleDelayRuntimeBlockFactory : RuntimeBlockFactory
    {
        public static SingleDelayRuntimeBlockFactory Instance = new SingleDelayRuntimeBlockFactory();

        SingleDelayRuntimeBlockFactory() : base(SingleDelayBlock.Type)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
                                                          Guid                blockId, Object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // The design-time identifier is forwarded unchanged.
            return new SingleDelayRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }
    }
}
