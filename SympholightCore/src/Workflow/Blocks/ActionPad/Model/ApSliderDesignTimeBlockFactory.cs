/*
 * Factory that pairs ApSliderBlock.Type with the ApSlider content class and creates
 * ApSliderDesignTimeBlock instances under the ActionPad "Fader" hierarchy entry.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using System;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    internal sealed class ApSliderDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Held statically and shared by every instance. The values 20 and 10 are passed as given,
        /// and the first value and three flags match the other ActionPad factories here.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            "ActionPad",
            "Fader",
            20,
            10,
            string.Empty,
            "Use this block if you want to set or receive values of Action Pad Faders in the Workflow Designer, e.g. if you want to control the Opacity of a Sequence.",
            true,
            true,
            false);

        public ApSliderDesignTimeBlockFactory(
            DesignTimeContent designTimeContent,
            IDesignTimeWorkflowModel workflowModel)
            : base(ApSliderBlock.Type, ApSlider.Class, designTimeContent, workflowModel, _hierarchyElement)
        {
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, System.Guid tabView, System.Guid blockId, WorkflowScheduleModes mode, System.Guid scheduleInstance)
        {
            // The new block gets the base factory's ManufacturedType, so the caller supplies every
            // value except the block type.
            return new ApSliderDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId, mode, scheduleInstance);
        }
    }
}
