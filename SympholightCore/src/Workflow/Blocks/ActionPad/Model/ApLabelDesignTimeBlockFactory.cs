/*
 * Factory that pairs ApLabelBlock.Type with the ApLabel content class and creates
 * ApLabelDesignTimeBlock instances, registering them under the ActionPad "Text Label" hierarchy
 * entry.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Blocks.ContentModel.Model;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    internal sealed class ApLabelDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Static, so all factory instances share one entry. The values 20 and 8 are passed as
        /// given, and the three trailing booleans match those of the other ActionPad factories.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            "ActionPad",
            "Text Label",
            20,
            8,
            string.Empty,
            "Use this block if you want to change the text of Action Pad labels from the Workflow Designer, e.g. if you want to display different messages on the Action Pad depending on the daytime.",
            true,
            true,
            false);

        public ApLabelDesignTimeBlockFactory(
            DesignTimeContent designTimeContent,
            IDesignTimeWorkflowModel workflowModel)
            : base(ApLabelBlock.Type, ApLabel.Class, designTimeContent, workflowModel, _hierarchyElement)
        {
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, System.Guid tabView, System.Guid blockId, WorkflowScheduleModes scheduleMode, System.Guid scheduleInstance)
        {
            // ManufacturedType comes from the base factory, so callers cannot pick a different
            // block type for the created block.
            return new ApLabelDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
