using SympholightCore.Workflow.Model;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Factory that creates design time instances of the <see cref="CheckConditionBlock"/>.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "To discourage instantiation of this class")]
    internal sealed class CheckConditionDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckConditionDesignTimeBlockFactory"/> class.
        /// </summary>
        public CheckConditionDesignTimeBlockFactory()
            : base(CheckConditionBlock.Type, _hierarchyElement)
        {
        }

        /// <summary>
        /// Hierarchy element for <see cref="CheckConditionDesignTimeBlockFactory"/>.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            category: "Condition",
            subCategory: "Compare Condition",
            categorySortOder: 50,
            blockSortOrder: 6,
            itemDisplayName: string.Empty,
            tooltipText: "Use this block to compare to values with each other.",
            isVisible: true,
            showCheckBoxOnLeafItem: true,
            showSubHeaderOnlyInTemplateMode: false);

        /// <summary>
        /// Static instance of this class.
        /// </summary>
        public static CheckConditionDesignTimeBlockFactory Instance = new CheckConditionDesignTimeBlockFactory();

        /// <summary>
        /// Gets a value indicating whether this factory creates blocks that can only be instantiated for a particular
        /// <see cref="IWorkflowOwner"/> instance.
        /// </summary>
        /// <remarks>
        /// <see langword="false"/> for this factory.
        /// </remarks>
        public override bool CreatesInstanceBasedBlocks
        {
            // Returning false means one block of this kind can be created for any workflow, not
            // only for one particular IWorkflowOwner.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a design time block of the type manufactured by this factory.
        /// </summary>
        /// <remarks>
        /// This method creates an instance of the <see cref="CheckConditionDesignTimeBlock"/> class.
        /// </remarks>
        /// <param name="owner">Design time workflow model that will own this block.</param>
        /// <param name="targetId">Unique ID of the block to target the design time block to. This is applicable only to blocks that create design time
        /// blocks that are specialized for specific <see cref="IWorkflowOwner"/> instances.</param>
        /// <param name="posX">X position of the block's center in the design canvas.</param>
        /// <param name="posY">Y position of the block's center in the design canvas.</param>
        /// <param name="tabView">ID of the <see cref="IWorkflowComponentTab"/> that will contain this block.</param>
        /// <param name="blockId">ID that will be assigned to the design time block.</param>
        /// <param name="scheduleMode">The scheduling mode to apply to the block.</param>
        /// <param name="scheduleInstance">If <paramref name="scheduleMode"/> is <see cref="WorkflowScheduleModes.Stand_Alone"/>, 
        /// this specifies the <see cref="Guid"/> of the <see cref="IManagedScheduleBlock"/> instance (or <see cref="Guid.Empty"/> if
        /// this is a design time instance).</param>
        /// <returns>The created design time block.</returns>
        internal override IDesignTimeBlock CreateDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            string targetId,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
        {
            // ManufacturedType is the CheckConditionBlock.Type passed to the base constructor.
            // targetId is unused because these blocks are not instance-based.
            var dtBlock = new CheckConditionDesignTimeBlock(owner, ManufacturedType, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
            return dtBlock;
        }
    }
}
