/*
 * Creates SplitterRuntimeBlock instances for the splitter block type through the shared static
 * Instance; the constructor is private. No state is kept, so every call returns a new block built
 * only from the given arguments.
 */
using System;

using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// <see cref="RuntimeBlockFactory"/> for <see cref="SplitterRuntimeBlock"/>s.
    /// </summary>
    sealed class SplitterRuntimeBlockFactory : RuntimeBlockFactory
    {
        public static SplitterRuntimeBlockFactory Instance = new SplitterRuntimeBlockFactory();

        SplitterRuntimeBlockFactory() :
            base(SplitterBlock.Type)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
                                                          Guid                blockId, Object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // The splitter finds its input by port name at run time, so no port setup is needed
            // here.
            return new SplitterRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }
    }
}
