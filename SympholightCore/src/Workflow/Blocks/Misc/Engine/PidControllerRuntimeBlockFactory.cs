/*
 * Singleton factory for the PID controller block type; for each runtime instance of that block it
 * creates a new PidControllerRuntimeBlock, passing every argument through unchanged.
 */
using System;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine {
    internal sealed class PidControllerRuntimeBlockFactory : RuntimeBlockFactory {
        public static PidControllerRuntimeBlockFactory Instance = new PidControllerRuntimeBlockFactory();

        /// <summary>
        /// The private constructor keeps Instance as the only factory object.
        /// </summary>
        private PidControllerRuntimeBlockFactory()
            : base(PidControllerBlock.Type) { }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, Object designTimeBlockIdentificator,
                                                          WorkflowScheduleModes scheduleMode, Guid scheduleInstance) {
            return new PidControllerRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }
    }
}
