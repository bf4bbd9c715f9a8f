/*
 * Creates design-time DALI observer blocks and registers them in the designer hierarchy under a
 * static hierarchy element. The constructor keeps the layout model, DALI manager and topology
 * observer. Each created block receives all three along with its position, tab, id and schedule
 * settings.
 */
using System;

using Torverex.Devices.Arrangement;

using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    internal sealed class DaliObserverDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// Shared by every instance of this factory and handed to the base constructor as the
        /// block's place in the hierarchy.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new(
            "DALI",
            "DALI Observer",
            90,
            30,
            string.Empty,
            "Use this block to process DALI information that can be collected from DALI fixtures.",
            true,
            true,
            false);

        private readonly LayoutModel _layoutModel;
        private readonly ExternalDaliManager _daliManager;
        private readonly WorkflowShowTopologyObserver _topologyObserver;


        public DaliObserverDesignTimeBlockFactory(LayoutModel layoutModel, ExternalDaliManager daliManager, WorkflowShowTopologyObserver topologyObserver)
            : base(DaliObserverBlock.Type, _hierarchyElement)
        {
            if (layoutModel == null)
            {
                throw new ArgumentNullException(nameof(layoutModel));
            }

            if (daliManager == null)
            {
                throw new ArgumentNullException(nameof(daliManager));
            }

            this._layoutModel = layoutModel;
            this._daliManager = daliManager;
            // The topology observer is not null-checked, unlike the other two arguments, so a null
            // value is stored and passed on to every block.
            this._topologyObserver = topologyObserver;
        }

        /// <summary>
        /// Observer blocks are not instance-based.
        /// </summary>
        public override bool CreatesInstanceBasedBlocks => false;

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId,
          WorkflowScheduleModes mode, Guid scheduleInstance)
        {

            // The targetId argument is not used, so every observer block is created without a
            // target.
            var block = new DaliObserverDesignTimeBlock(owner, posX, posY, tabView, blockId, mode, scheduleInstance, this._layoutModel, this._daliManager, this._topologyObserver);
            return block;
        }
    }
}
