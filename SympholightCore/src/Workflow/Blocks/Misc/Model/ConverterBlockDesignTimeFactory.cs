/*
 * Registers the converter block with the designer: one shared factory pairs ConverterBlock.Type
 * with a palette entry under "Data", and each request builds a new ConverterDesignTimeBlock.
 */
using System;

using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class ConverterBlockDesignTimeFactory : DesignTimeBlockFactory
    {
        private ConverterBlockDesignTimeFactory() : base(ConverterBlock.Type, _hierarchyElement)
        {
        }

        public override Boolean CreatesInstanceBasedBlocks
        {
            get { return false; }
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, String targetId, Double posX, Double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // The targetId argument is not used; only position, tab, block identity and schedule
            // data are passed on.
            return new ConverterDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }

        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            "Data",
            "Converter",
            30,
            12,
            String.Empty,
            "Use this block to convert data types.\r\n Since v3.0 this block is obsolete as the Workflow Designer Blocks are converting data types automatically.",
            true,
            true,
            false);

        /// <summary>
        /// Static initializers run in declaration order, so _hierarchyElement is already built when
        /// this constructor hands it to the base; declaring this field first would pass null
        /// instead.
        /// </summary>
        public static ConverterBlockDesignTimeFactory Instance = new ConverterBlockDesignTimeFactory();
    }
}
