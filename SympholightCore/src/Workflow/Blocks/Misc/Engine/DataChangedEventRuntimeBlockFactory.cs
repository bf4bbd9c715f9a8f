/*
 * Creates DataChangedEventRuntimeBlock instances for the DataChangedEventBlock type. Callers go
 * through the shared Instance because the constructor is private. The factory keeps no state and
 * passes every argument of CreateRuntimeBlock unchanged to the block's constructor.
 */
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class DataChangedEventRuntimeBlockFactory : RuntimeBlockFactory
    {
        public static DataChangedEventRuntimeBlockFactory Instance =
            new DataChangedEventRuntimeBlockFactory();

        private DataChangedEventRuntimeBlockFactory()
            : base(DataChangedEventBlock.Type)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentificator,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new DataChangedEventRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }
    }
}
