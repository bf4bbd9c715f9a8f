/*
 * Registers the human centric lighting block under "Process" in the tree view. It creates one
 * HumanCentricLightingDesignTimeBlock per request and hands each block the injected date-time
 * provider.
 */
using Torverex.Base.Utils;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class HumanCentricLightingDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private readonly IDateTimeProvider _dateTimeProvider;
        /// <summary>
        /// Places the block in the tree under "Process" with the display name and description shown
        /// in the tree.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            "Process",
            "Human Centric Lighting (HCL)",
            70,
            6,
            "",
            "Use this block to create human centric lighting features like defining a color temperature curve depending on the time of day.");

        /// <summary>
        /// The provider is stored rather than read here, so each block takes "now" at the moment it
        /// is created.
        /// </summary>
        public HumanCentricLightingDesignTimeBlockFactory(IDateTimeProvider dateTimeProvider) : base(HumanCentricLightingBlock.Type, _hierarchyElement)
        {
            _dateTimeProvider = dateTimeProvider;
        }

        /// <inheritdoc />
        public override bool CreatesInstanceBasedBlocks => false;

        /// <inheritdoc />
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, System.Guid tabView, System.Guid blockId, WorkflowScheduleModes scheduleMode, System.Guid scheduleInstance)
        {
            // Each new block dates its default curves from the day it is created, not from the day
            // the factory was built.
            return new HumanCentricLightingDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, _dateTimeProvider);
        }
    }
}
