/*
 * Supplies the workflow engine with switch-condition runtime blocks. The private constructor
 * registers the block type with the base factory, and callers reach the single shared Instance,
 * whose CreateRuntimeBlock builds a new SwitchConditionRuntimeBlock on every call with the
 * arguments unchanged.
 */
using System;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class SwitchConditionRuntimeBlockFactory : RuntimeBlockFactory
    {
        SwitchConditionRuntimeBlockFactory()
            : base(SwitchConditionBlock.Type)
        {
            
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new SwitchConditionRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }

        public static SwitchConditionRuntimeBlockFactory Instance = new SwitchConditionRuntimeBlockFactory();
    }
}
