/*
 * Supplies the workflow designer with Observe RDM blocks. Each factory holds an updater manager,
 * an RDM manager, a layout model and a synchronization target, and gives the same four references
 * to every RdmObserverDesignTimeBlock it creates. The public constructor fixes the manufactured
 * type to RdmObserverBlock.Type and passes the shared hierarchy entry, so outside code cannot
 * build this factory for another block type.
 */
using System;

using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Interfaces.Rdm;

using SympholightCore.Workflow.Blocks.Rdm.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Rdm.Model
{
    internal sealed class RdmObserverDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private readonly RdmObserverBlockUpdaterManager _blockUpdaterManager;

        private readonly SympholightRdmManager _rdmManager;

        private readonly LayoutModel _layoutModel;

        private readonly ISynchronizationTarget _synchronizationTarget;

        /// <summary>
        /// Built once for the type as a static, so every factory instance hands the base class the
        /// same hierarchy entry. Its numeric and flag arguments are passed through unchanged.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new(
            "RDM",
            "Observe RDM",
            95,
            14,
            string.Empty,
            "Use this block to process RDM information that can be collected from RDM fixtures, e.g. temperatures.",
            true,
            true,
            false);

        /// <summary>
        /// Outside code can only reach the private constructor through this one, which always
        /// supplies RdmObserverBlock.Type as the manufactured type.
        /// </summary>
        public RdmObserverDesignTimeBlockFactory(
            RdmObserverBlockUpdaterManager blockUpdaterManager,
            SympholightRdmManager rdmManager,
            LayoutModel layoutModel,
            ISynchronizationTarget synchronizationTarget)
            : this(
                blockUpdaterManager,
                rdmManager,
                layoutModel,
                RdmObserverBlock.Type,
                synchronizationTarget)
        {
        }

        private RdmObserverDesignTimeBlockFactory(
            RdmObserverBlockUpdaterManager blockUpdaterManager,
            SympholightRdmManager rdmManager,
            LayoutModel layoutModel,
            IBlockType manufacturedType,
            ISynchronizationTarget synchronizationTarget)
            : base(manufacturedType, _hierarchyElement)
        {
            this._blockUpdaterManager = blockUpdaterManager;
            // rdmManager, layoutModel and synchronizationTarget are checked here. A null throws
            // ArgumentNullException when the factory is built, not later when a block is created.
            this._rdmManager = rdmManager ?? throw new ArgumentNullException("rdmManager");
            this._layoutModel = layoutModel ?? throw new ArgumentNullException("layoutModel");
            this._synchronizationTarget = synchronizationTarget ?? throw new ArgumentNullException("synchronizationTarget");
        }

        public override bool CreatesInstanceBasedBlocks => false;

        /// <summary>
        /// Each call returns a new block. The block gets its position, tab, id, schedule mode and
        /// schedule instance from the caller, and the four references held by this factory, so all
        /// blocks from one factory share those instances.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance)
        {
            return new RdmObserverDesignTimeBlock(
                owner,
                posX,
                posY,
                tabView,
                blockId,
                mode,
                scheduleInstance,
                this._blockUpdaterManager,
                this._rdmManager,
                this._layoutModel,
                this._synchronizationTarget);
        }
    }
}
