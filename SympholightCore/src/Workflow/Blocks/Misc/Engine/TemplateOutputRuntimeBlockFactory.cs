/*
 * Creates template output runtime blocks through a single shared factory instance, registered for
 * the template output block type.
 */
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class TemplateOutputRuntimeBlockFactory : RuntimeBlockFactory
    {
        public static TemplateOutputRuntimeBlockFactory Instance = new TemplateOutputRuntimeBlockFactory();

        /// <summary>
        /// The constructor is private, so Instance is the only factory of this kind.
        /// </summary>
        private TemplateOutputRuntimeBlockFactory() : base(TemplateOutputBlock.Type)
        {

        }

        /// <summary>
        /// Forwards every argument unchanged to the block's constructor.
        /// </summary>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new TemplateOutputRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }
    }
}
