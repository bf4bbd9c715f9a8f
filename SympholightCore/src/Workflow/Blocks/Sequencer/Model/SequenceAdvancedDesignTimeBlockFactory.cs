/*
 * Supplies the design-time factory for the Adjust Sequence block. The constructor hands the block
 * type, the Sequence content class, the content and workflow model, and a static hierarchy entry
 * to ContentBasedDesignTimeBlockFactory. CreateDesignTimeBlock then builds a
 * SequenceAdvancedDesignTimeBlock from the given position, tab, id and schedule values.
 */
using System;
using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Sequencer.Model
{
    internal sealed class SequenceAdvancedDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Category "Sequence", sort value 4, placing it after Control Sequence with 2.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Sequence", "Adjust Sequence", 80, 4, string.Empty, "Use this block to control some advanced parameters of a Sequence, e.g. the priority value of a Sequence.", true, true, false);

        /// <summary>
        /// Every instance shares the one static _hierarchyElement, so the category, name and sort
        /// value are the same for all factories of this type.
        /// </summary>
        public SequenceAdvancedDesignTimeBlockFactory(DesignTimeContent designTimeContent, IDesignTimeWorkflowModel workflowModel)
            : base(SequenceAdvancedBlock.Type, Sequence.Class, designTimeContent, workflowModel, _hierarchyElement)
        {
        }

        /// <summary>
        /// ManufacturedType comes from the base factory and is SequenceAdvancedBlock.Type.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new SequenceAdvancedDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
