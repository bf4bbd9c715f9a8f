using System;

using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// <see cref="DesignTimeBlockFactory"/> for the inverter.
    /// </summary>
    internal sealed class InverterDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// Define the hierarchy element in which the inverter block appears in the tree view.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            "Logic",
            "NOT",
            60,
            6,
            "",
            "Use this block to negate a boolean value: if the input is true, the output will be false and vice versa.");

        /// <summary>
        /// Instance of the block factory.
        /// </summary>
        public static InverterDesignTimeBlockFactory Instance = new InverterDesignTimeBlockFactory();

        /// <summary>
        /// Private contructor.
        /// </summary>
        private InverterDesignTimeBlockFactory() : base(InverterBlock.Type, _hierarchyElement)
        {
        }

        /// <inheritdoc />
        public override bool CreatesInstanceBasedBlocks => false;

        /// <inheritdoc />
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // The target id is not used, because this factory does not create instance based
            // blocks.
            return new InverterDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
