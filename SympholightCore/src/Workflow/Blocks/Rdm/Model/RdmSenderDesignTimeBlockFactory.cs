/*
 * Registers the "Send RDM" entry for the workflow designer and creates RdmSenderDesignTimeBlock
 * instances for RdmSenderBlock.Type. Every block it creates gets the same RDM manager, topology
 * observer and synchronization target that were given to the factory. Each block also receives its
 * own position, tab view, id and schedule.
 */
namespace SympholightCore.Workflow.Blocks.Rdm.Model
{
    using System;
    using Torverex.Contracts.Internal.Threading;
    using Torverex.Devices.Interfaces.Rdm;
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Model;

    internal sealed class RdmSenderDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// Static, so one hierarchy entry, carrying the "RDM" and "Send RDM" labels and the block's
        /// help text, is shared by every factory instance.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("RDM", "Send RDM", 95, 12, string.Empty, "Use this block to send RDM messages to specified destination remote devices.", true, true, false);

        private readonly SympholightRdmManager _rdmManager;
        private readonly WorkflowShowTopologyObserver _topologyObserver;
        private readonly ISynchronizationTarget _synchronizationTarget;

        public RdmSenderDesignTimeBlockFactory(SympholightRdmManager rdmManager,
                                               WorkflowShowTopologyObserver topologyObserver,
                                               ISynchronizationTarget synchronizationTarget)
            : base(RdmSenderBlock.Type, _hierarchyElement)
        {
            this._rdmManager = rdmManager;
            this._topologyObserver = topologyObserver;
            this._synchronizationTarget = synchronizationTarget;
        }

        /// <summary>
        /// Always false, so this factory declares to its base that it does not create
        /// instance-based blocks.
        /// </summary>
        public override bool CreatesInstanceBasedBlocks
        {
            get { return false; }
        }

        /// <summary>
        /// targetId is accepted but not passed to the block. The design-time block receives only
        /// its placement, identity, schedule mode and instance, plus the shared services.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner,
                                                                 String targetId,
                                                                 Double posX,
                                                                 Double posY,
                                                                 Guid tabView,
                                                                 Guid blockId,
                                                                 WorkflowScheduleModes mode,
                                                                 Guid scheduleInstance)
        {
            return new RdmSenderDesignTimeBlock(owner,
                                                posX,
                                                posY,
                                                tabView,
                                                blockId,
                                                mode,
                                                scheduleInstance,
                                                this._rdmManager,
                                                this._topologyObserver,
                                                this._synchronizationTarget);
        }
    }
}
