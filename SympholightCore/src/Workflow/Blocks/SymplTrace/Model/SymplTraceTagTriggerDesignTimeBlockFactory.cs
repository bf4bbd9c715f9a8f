/*
 * Registers the tag trigger block in the editor's block hierarchy and creates its design-time
 * instances. Every block created here is handed the same topology observer, interface repository
 * and synchronization target that were passed to the factory's constructor.
 */
using System;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.SymplTrace.Model
{
    internal sealed class SymplTraceTagTriggerDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private readonly WorkflowShowTopologyObserver _workflowShowTopologyObserver;
        private readonly ISymplTraceInterfaceRepository _symplTraceInterfaceRepository;
        private readonly ISynchronizationTarget _synchronizationTarget;

        /// <summary>
        /// One hierarchy entry, placed under "Device", is shared by every instance of this factory
        /// and is passed to the base constructor.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            "Device",
            SymplTraceTagTriggerBlock.Type.DisplayName,
            100,
            30,
            string.Empty,
            "Use this block to receive events if a Bluetooth LE Tag is in range or out of range.",
            true,
            true,
            false);

        public SymplTraceTagTriggerDesignTimeBlockFactory(WorkflowShowTopologyObserver workflowShowTopologyObserver,
            ISymplTraceInterfaceRepository symplTraceInterfaceRepository,
            ISynchronizationTarget synchronizationTarget)
            : base(SymplTraceTagTriggerBlock.Type, _hierarchyElement)
        {
            _workflowShowTopologyObserver = workflowShowTopologyObserver;
            _symplTraceInterfaceRepository = symplTraceInterfaceRepository;
            _synchronizationTarget = synchronizationTarget;
        }

        /// <summary>
        /// The factory creates one general kind of block, not a block for each device instance.
        /// </summary>
        public override bool CreatesInstanceBasedBlocks => false;

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId,
            double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // Position, tab, id and schedule settings are passed through as given, and the shared
            // dependencies are added to each new block.
            return new SymplTraceTagTriggerDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode,
                scheduleInstance, _workflowShowTopologyObserver,
                _symplTraceInterfaceRepository, _synchronizationTarget);
        }
    }
}
