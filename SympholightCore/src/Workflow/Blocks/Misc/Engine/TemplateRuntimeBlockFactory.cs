/*
 * Creates template runtime blocks for the workflow engine, registered for the template block type.
 */
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    public class TemplateRuntimeBlockFactory : RuntimeBlockFactory
    {
        public static TemplateRuntimeBlockFactory Instance = new TemplateRuntimeBlockFactory();

        /// <summary>
        /// The constructor is public, so other instances can exist besides Instance.
        /// </summary>
        public TemplateRuntimeBlockFactory() : base(TemplateBlock.Type)
        {
            
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // No target id is passed, so the block gets the constructor's default of null.
            return new TemplateRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }
    }
}
