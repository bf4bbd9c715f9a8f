/*
 * Makes the color wheel block available in the designer. The factory pairs
 * ApColorPickerWheelBlock.Type with its content-model class and a static hierarchy entry, and
 * creates a design-time block each time one is placed.
 */
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Model;
using Torverex.Content.Model;
using Torverex.Content.ActionPad.Controls.ContentModel;
using System;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    internal sealed class ApColorPickerWheelDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
    {
        #region --- Hierarchy stuff ---

        /// <summary>
        /// The entry is static, so it exists before any constructor runs and can be passed inside
        /// the base(...) call. One instance is shared by every factory.
        /// </summary>
        private readonly static HierarchyElement _hierarchyElement = new HierarchyElement(
           "ActionPad",
           "Color Wheel",
           20,
           16,
           string.Empty,
           "Use this block to set color",
           true,
           true,
           false);

        #endregion --- Hierarchy stuff ---

        #region --- Construction ---

        /// <summary>
        /// Reading ApColorPickerWheelBlock.Type here triggers that class's static constructor. The
        /// first factory built therefore also assembles the block type and its port attributes.
        /// </summary>
        public ApColorPickerWheelDesignTimeBlockFactory(DesignTimeContent designTimeContent, IDesignTimeWorkflowModel workflowModel)
            : base(ApColorPickerWheelBlock.Type, ApColorPickerWheel.Class, designTimeContent, workflowModel, _hierarchyElement)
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
           WorkflowScheduleModes mode,
           Guid scheduleInstance)
        {
            // Every argument is forwarded unchanged and in order; mode becomes the block's
            // scheduleMode. The type passed is the base factory's ManufacturedType.
            return new ApColorPickerWheelDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId, mode, scheduleInstance);
        }

        #endregion --- CreateDesignTimeBlock ---

        #endregion --- Methods ---
    }
}
