/*
 * Makes the Inline Frame block available in the designer. It pairs ApIFrameBlock.Type with its
 * content-model class and a static hierarchy entry, and creates an ApIFrameDesignTimeBlock for
 * each placed target.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    internal sealed class ApIFrameDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
    {
        #region --- Hierarchy stuff ---

        /// <summary>
        /// The entry is static, so it is initialized before any factory instance exists and can be
        /// used in the base(...) call. Every instance shares it.
        /// </summary>
        private readonly static HierarchyElement
            _hierarchyElement = new HierarchyElement(
          "ActionPad",
          "Inline Frame",
          20,
          12,
          string.Empty,
          "Use this block if you want to change the url for the Frame content.",
          true,
          true,
          false);

        #endregion --- Hierarchy stuff ---

        #region --- Construction ---

        /// <summary>
        /// Reading ApIFrameBlock.Type here forces that class's static constructor to finish first.
        /// The base factory therefore receives a complete type.
        /// </summary>
        public ApIFrameDesignTimeBlockFactory(
            DesignTimeContent designTimeContent, IDesignTimeWorkflowModel workflowModel)
            : base(
                  ApIFrameBlock.Type,
                  ApIFrame.Class,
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
            // The placement arguments are forwarded unchanged and in order. The block type is the
            // base factory's ManufacturedType.
            return new ApIFrameDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }

        #endregion --- CreateDesignTimeBlock ---

        #endregion --- Methods ---
    }
}
