/*
 * Builds tag-trigger runtime blocks and gives each one the single repository passed to this
 * factory's constructor.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using SympholightCore.Workflow.Blocks.SymplTrace.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.SymplTrace.Engine
{
    internal sealed class SymplTraceTagTriggerRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly ISymplTraceInterfaceRepository _symplTraceInterfaceRepository;

        public SymplTraceTagTriggerRuntimeBlockFactory(ISymplTraceInterfaceRepository symplTraceInterfaceRepository)
            : base(SymplTraceTagTriggerBlock.Type)
        {
            _symplTraceInterfaceRepository = symplTraceInterfaceRepository;
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // No design-time lookup is needed here. Every call creates a new block, and each block
            // it creates subscribes to the same repository until that block is destroyed.
            return new SymplTraceTagTriggerRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, _symplTraceInterfaceRepository);
        }
    }
}
