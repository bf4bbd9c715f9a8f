/*
 * Makes the Text Input block available in the designer. It passes ApEditTextBlock.Type, the
 * content-model class and a static hierarchy entry to the base factory, and creates a design-time
 * block for each placement.
 */
using System;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    internal sealed class ApEditTextDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
    {
        #region --- Hierarchy stuff ---

        /// <summary>
        /// The entry is static, so it is built once for all factory instances. It exists before the
        /// constructor's base call that uses it. The long string is the description text carried by
        /// the entry.
        /// </summary>
        private readonly static HierarchyElement _hierarchyElement = new HierarchyElement(
           "ActionPad",
           "Text Input",
           20,
           8,
           string.Empty,
           "Use this block if you want to change the text of Action Pad labels from the Workflow Designer, e.g. if you want to display different messages on the Action Pad depending on the daytime.",
           true,
           true,
           false);

        #endregion --- Hierarchy stuff ---

        #region --- Construction ---

        /// <summary>
        /// Reading ApEditTextBlock.Type here runs that class's static constructor if it has not yet
        /// run. The type therefore arrives fully built, with its attributes attached.
        /// </summary>
        public ApEditTextDesignTimeBlockFactory(
            DesignTimeContent designTimeContent, IDesignTimeWorkflowModel workflowModel)
            : base(
                  ApEditTextBlock.Type,
                  ApEditText.Class,
                  designTimeContent,
                  workflowModel,
                  _hierarchyElement)
        { }

        #endregion --- Construction ---

        #region --- Methods ---

        #region --- CreateDesignTimeBlock ---

        internal override IDesignTimeBlock CreateDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            string targetId,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
        {
            // All arguments are passed straight through in the same order. The type comes from the
            // base factory's ManufacturedType rather than from the constructor argument.
            return new ApEditTextDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }

        #endregion --- CreateDesignTimeBlock ---

        #endregion --- Methods ---
    }
}
