/*
 * Supplies one shared factory that creates design-time toggle blocks at a given position, tab view
 * and schedule, handing ToggleBlock.Type and a fixed hierarchy entry, category "Process" and name
 * "Toggle" with its description, to the base factory.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class ToggleDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// Declared before Instance, so it is already set when Instance runs the constructor,
        /// because static field initializers run in the order they are written.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Process", "Toggle", 70, 8, String.Empty, "Use this block to achieve a toggle functionality, e.g. first button press: light on, second button press: light off.");

        /// <summary>
        /// A single shared instance; the private constructor prevents creating any others.
        /// </summary>
        public static ToggleDesignTimeBlockFactory Instance = new ToggleDesignTimeBlockFactory();

        private ToggleDesignTimeBlockFactory()
            : base(ToggleBlock.Type, _hierarchyElement)
        {
        }

        public override Boolean CreatesInstanceBasedBlocks
        {
            get { return false; }
        }

        /// <summary>
        /// targetId is ignored because toggle blocks are not instance based.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, String targetId, Double posX, Double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance)
        {
            return new ToggleDesignTimeBlock(owner, posX, posY, tabView, blockId, mode, scheduleInstance);
        }
    }
}
