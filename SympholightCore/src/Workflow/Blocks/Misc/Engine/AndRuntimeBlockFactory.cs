/*
 * A singleton factory that registers under the And block type and builds an AndRuntimeBlock from
 * the arguments it receives.
 */
using System;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class AndRuntimeBlockFactory : RuntimeBlockFactory
    {
        /// <summary>
        /// Shared instance; the private constructor keeps this the only one created by this code.
        /// </summary>
        public static AndRuntimeBlockFactory Instance = new AndRuntimeBlockFactory();

        private AndRuntimeBlockFactory() : base(AndBlock.Type)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // All arguments are passed through unchanged; the block type comes from AndBlock.Type
            // inside the block's own base call.
            return new AndRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }
    }
}
