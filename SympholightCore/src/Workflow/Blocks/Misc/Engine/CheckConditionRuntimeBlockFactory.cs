/*
 * Creates runtime blocks for the check-condition block type, passing every argument unchanged to a
 * new CheckConditionRuntimeBlock. A shared static Instance is provided, but the constructor is
 * public, so other instances can also be made.
 */
using System;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class CheckConditionRuntimeBlockFactory : RuntimeBlockFactory
    {
        /// <summary>
        /// Shared instance registered for the check-condition type through the base constructor.
        /// </summary>
        public static CheckConditionRuntimeBlockFactory Instance = new CheckConditionRuntimeBlockFactory();

        public CheckConditionRuntimeBlockFactory()
            : base(CheckConditionBlock.Type)
        { }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new CheckConditionRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }      
    }
}
