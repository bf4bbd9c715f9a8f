/*
 * Shows the multiplication block's currently known operand values as its display name. A property
 * change, an input switching between port and property, or a value change on a subscribed port
 * each gathers the values through the base class and rebuilds the text. The constructor sets no
 * preview, so the text is whatever the base left until the first such event.
 */
namespace SympholightCore.Workflow.Blocks.Mathematics.Model
{
    using System;
    using System.Collections.Generic;

    using Torverex.Contracts.Internal.EventArgs;

    using SympholightCore.Workflow.Model;
    using SympholightCore.Workflow.Model.Descriptors;
    using SympholightCore.Workflow.Model.DataTypes;

    using SympholightCore.Workflow.Blocks.Mathematics.Engine;

    /// <summary>
    /// Design-time multiplication block that shows a preview "a * b * c" of the operand values
    /// currently known.
    /// </summary>
    internal class MultiplicationDesignTimeBlock : CommonMathDesignTimeBlock
    {
        public MultiplicationDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, MultiplicationBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance)
        { }

        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            // The preview is rebuilt before the base handler runs, so a new input count is not yet
            // reflected in it.
            this.UpdateTargetDisplayName(this.GatherInputValues());

            base.OnPropertyChanged(property);
        }

        protected override void OnInterchangeableInputTypeChanged(IDesignTimeInterchangeableInput interchangeableInput, IInterchangeableInputContent oldContent)
        {
            base.OnInterchangeableInputTypeChanged(interchangeableInput, oldContent);

            this.UpdateTargetDisplayName(this.GatherInputValues());
        }
        
        protected override void HandlePortValueChanged(object sender, ValueChangedEventArgs<object> e)
        {
            // The event arguments are ignored and every operand is read again.
            this.UpdateTargetDisplayName(this.GatherInputValues());
        }

        /// <summary>
        /// Joins the values with " * ". Example: [2, 3, 4] gives "2 * 3 * 4". An empty or null list
        /// keeps the previous text.
        /// </summary>
        private void UpdateTargetDisplayName(List<double> gatherInputValues)
        {
            if (gatherInputValues != null && gatherInputValues.Count > 0)
            {
                var targetDisplayName = string.Empty;
                for (var i = 0; i < gatherInputValues.Count; i++)
                {
                    // Only the last value gets no trailing separator: [2, 3] builds "2 * " then "2
                    // * 3". Ports without a value are skipped, so fewer factors than operands may
                    // appear.
                    targetDisplayName += i == gatherInputValues.Count - 1 ? string.Format("{0}", gatherInputValues[i]) : string.Format("{0} * ", gatherInputValues[i]);
                }

                this.TargetDisplayName = targetDisplayName;
            }
        }
    }
}
