/*
 * Supplies the design-time factory for the Control Sequence block, built like the Adjust Sequence
 * factory but with SequenceBasicBlock.Type and its own hierarchy entry. CreateDesignTimeBlock
 * passes the owner, target id, position, tab, block id and schedule values unchanged to a new
 * SequenceBasicDesignTimeBlock.
 */
using System;
using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Sequencer.Model
{
    internal sealed class SequenceBasicDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Category "Sequence", sort value 2, so it is listed before Adjust Sequence.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Sequence", "Control Sequence", 80, 2, string.Empty, "Use this block to control the opacity and play state of a sequence or to react on play state changes, e.g. to start, stop or pause a Sequence.", true, true, false);

        public SequenceBasicDesignTimeBlockFactory(DesignTimeContent designTimeContent, IDesignTimeWorkflowModel workflowModel)
            : base(SequenceBasicBlock.Type, Sequence.Class, designTimeContent, workflowModel, _hierarchyElement)
        {
        }

        /// <summary>
        /// ManufacturedType comes from the base factory and is SequenceBasicBlock.Type.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // Each call returns a new block and the factory keeps no reference to it, so two calls
            // yield two independent objects.
            return new SequenceBasicDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
