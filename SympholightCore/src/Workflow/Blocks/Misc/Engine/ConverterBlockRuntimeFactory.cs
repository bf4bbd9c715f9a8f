/*
 * Creates runtime blocks for the converter block type by constructing a ConverterRuntimeBlock with
 * the arguments unchanged. The private constructor makes the static Instance the only object of
 * this class.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine {
    using System;
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model;

    internal class ConverterBlockRuntimeFactory : RuntimeBlockFactory {
        public static ConverterBlockRuntimeFactory Instance = new ConverterBlockRuntimeFactory();

        private ConverterBlockRuntimeFactory()
            : base(ConverterBlock.Type) {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) {
            return new ConverterRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }
    }
}
