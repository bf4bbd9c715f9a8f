/*
 * Supplies the workflow engine with switch-case runtime blocks. A single shared instance,
 * registered for the switch-case block type through the base constructor, creates a new
 * SwitchCaseRuntimeBlock on each call.
 */
using System;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class SwitchCaseRuntimeBlockFactory : RuntimeBlockFactory
    {
        SwitchCaseRuntimeBlockFactory()
            : base(SwitchCaseBlock.Type)
        {
            
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // No target id is passed, so the block's constructor uses its default of null.
            return new SwitchCaseRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }

        public static SwitchCaseRuntimeBlockFactory Instance = new SwitchCaseRuntimeBlockFactory();
    }
}
