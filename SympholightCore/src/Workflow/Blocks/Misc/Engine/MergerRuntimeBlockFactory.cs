/*
 * Creates MergerRuntimeBlock instances for the Merger block type, passing every argument through
 * unchanged. A single shared Instance is exposed, since the constructor is private.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model;
    using System;

    internal sealed class MergerRuntimeBlockFactory : RuntimeBlockFactory
    {
        private MergerRuntimeBlockFactory() : base(MergerBlock.Type) { }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new MergerRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }

        /// <summary>
        /// This shared object is the only way to get the factory, because its constructor is
        /// private.
        /// </summary>
        public static MergerRuntimeBlockFactory Instance = new MergerRuntimeBlockFactory();
    }
}
