/*
 * Supplies one shared factory for design-time log-text blocks. The factory hands the block type
 * and a fixed hierarchy entry to the base factory, and its create method builds each block
 * instance.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class LogTextDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private LogTextDesignTimeBlockFactory()
            : base(LogTextBlock.Type, _hierarchyElement)
        {
        }

        public override Boolean CreatesInstanceBasedBlocks
        {
            get { return false; }
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, String targetId, Double posX,
            Double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // targetId is not passed on; the block gets only owner, position, tab view, id and
            // schedule settings.
            return new LogTextDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }

        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Interface", "Write Logbook", 110, 10,
            String.Empty, "Use this block to write a Logbook Message to the Log Tab.", true, true, false);

        /// <summary>
        /// Keep this below _hierarchyElement. Static fields initialize in textual order, so placing
        /// this first would run the constructor while _hierarchyElement is still null.
        /// </summary>
        public static LogTextDesignTimeBlockFactory Instance = new LogTextDesignTimeBlockFactory();
    }
}
