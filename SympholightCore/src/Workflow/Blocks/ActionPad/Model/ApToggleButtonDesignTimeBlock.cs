/*
 * Supplies the design-time side of the toggle-button block. A factory, holding a hierarchy entry
 * under ActionPad, creates target-bound design-time blocks of the type built by
 * ApToggleButtonBlock. The block class itself adds nothing but forwarding its arguments to
 * TargetBasedDesignTimeBlock.
 */
using System;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    internal class ApToggleButtonDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        /// <summary>
        /// Forwards every argument unchanged and appends the constant 80 as the final base
        /// argument.
        /// </summary>
        public ApToggleButtonDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) : base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
        }
    }

    internal sealed class ApToggleButtonDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Static, so a single entry is shared by all factory instances. It holds the ActionPad and
        /// Toggle Button labels and a usage description, and is passed to the base constructor.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("ActionPad", "Toggle Button", 20, 4, string.Empty, "Use this block to use toggle on and off events to trigger elements in the Workflow Designer, e.g. if you want to start and stop a Sequence from Toggle Button.", true, true, false);

        /// <summary>
        /// Reading ApToggleButtonBlock.Type here runs that class's static constructor if it has not
        /// run yet, so the block type is complete before the base constructor receives it.
        /// </summary>
        public ApToggleButtonDesignTimeBlockFactory(DesignTimeContent designTimeContent, IDesignTimeWorkflowModel workflowModel) : base(ApToggleButtonBlock.Type, ApToggleButton.Class, designTimeContent, workflowModel, _hierarchyElement)
        {
            
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance)
        {
            // Uses ManufacturedType from the base factory rather than ApToggleButtonBlock.Type,
            // and passes all other arguments straight through.
            return new ApToggleButtonDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId, mode, scheduleInstance);
        }
    }
}
