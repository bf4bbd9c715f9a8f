/*
 * Creates LogTextRuntimeBlock instances for the LogText block type, passing every argument through
 * unchanged. The private constructor together with the static Instance field makes one shared
 * factory for that type.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model;
    using System;

    internal sealed class LogTextRuntimeBlockFactory : RuntimeBlockFactory
    {
        private LogTextRuntimeBlockFactory() : base(LogTextBlock.Type) { }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new LogTextRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }

        /// <summary>
        /// This shared object is the only way to get the factory, because its constructor is
        /// private.
        /// </summary>
        public static LogTextRuntimeBlockFactory Instance = new LogTextRuntimeBlockFactory();
    }
}
