/*
 * Factory that pairs the image block type with the ApImage content class and builds
 * ApImageDesignTimeBlock instances for a target, placing them under the ActionPad "Image"
 * hierarchy entry.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using System;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    internal sealed class ApImageDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Static, so every instance shares one entry. The numbers 20 and 6 go to HierarchyElement
        /// as given, and only the second number differs across the ActionPad factories here.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            "ActionPad",
            "Image",
            20,
            6,
            string.Empty,
            "Use this block to set the image item",
            true,
            true,
            false);

        public ApImageDesignTimeBlockFactory(
            DesignTimeContent designTimeContent,
            IDesignTimeWorkflowModel workflowModel)
            : base(ApImageBlock.Type, ApImage.Class, designTimeContent, workflowModel, _hierarchyElement)
        {
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, System.Guid tabView, System.Guid blockId, WorkflowScheduleModes mode, System.Guid scheduleInstance)
        {
            // Uses the inherited ManufacturedType instead of taking a block type from the caller.
            return new ApImageDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId, mode, scheduleInstance);
        }
    }
}
