/*
 * Registers the password input block in the designer catalogue and creates its canvas blocks. The
 * constructor hands the base the runtime type from ApPasswordTextBlock, the ApPasswordText content
 * class and the shared hierarchy entry. CreateDesignTimeBlock then builds each
 * ApPasswordTextDesignTimeBlock with that stored type.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using System;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    /// <summary>
    /// Catalogue entry and factory for the password input. It pairs ApPasswordTextBlock.Type with
    /// ApPasswordText.Class.
    /// </summary>
    internal sealed class ApPasswordTextDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Built once and shared by every factory instance.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            "ActionPad",
            "Password Input",
            20,
            8,
            string.Empty,
            "Use this block if you want to change the text of Action Pad labels from the Workflow Designer, e.g. if you want to display different messages on the Action Pad depending on the daytime.",
            true,
            true,
            false);

        /// <summary>
        /// Reading ApPasswordTextBlock.Type runs that class's static constructor first, so the
        /// ports, properties and attributes are all in place before the base receives the type.
        /// </summary>
        public ApPasswordTextDesignTimeBlockFactory(
            DesignTimeContent designTimeContent,
            IDesignTimeWorkflowModel workflowModel)
            : base(ApPasswordTextBlock.Type, ApPasswordText.Class, designTimeContent, workflowModel, _hierarchyElement)
        {
        }

        /// <summary>
        /// The block type always comes from ManufacturedType.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, System.Guid tabView, System.Guid blockId, WorkflowScheduleModes scheduleMode, System.Guid scheduleInstance)
        {
            // Only the caller's target, position, view, id and schedule vary here; the fixed 80
            // passed to the base is set inside the block class.
            return new ApPasswordTextDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
