/*
 * Factory that pairs ApPageNavigationBlock.Type with the ApContent content class and creates
 * ApPageNavigationDesignTimeBlock instances under the ActionPad "Page Navigation" hierarchy entry.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using System;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    internal sealed class ApPageNavigationDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// One static entry shared by all instances. The values 20 and 18 are passed through
        /// unchanged, and the trailing flags true, true, false are the same as in the other
        /// ActionPad factories.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            "ActionPad",
            "Page Navigation",
            20,
            18,
            string.Empty,
            "Use this block if you would like to switch to a certain Action Pad Page on all devices that are actually showing the corresponding Action Pad, e.g. if you want to show a specific page in case an emergency comes up.",
            true,
            true,
            false);

        public ApPageNavigationDesignTimeBlockFactory(
            DesignTimeContent designTimeContent,
            IDesignTimeWorkflowModel workflowModel)
            : base(ApPageNavigationBlock.Type, ApContent.Class, designTimeContent, workflowModel, _hierarchyElement)
        {
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, System.Guid tabView, System.Guid blockId, WorkflowScheduleModes scheduleMode, System.Guid scheduleInstance)
        {
            // The created block takes the base factory's ManufacturedType, not a type chosen by
            // the caller.
            return new ApPageNavigationDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
