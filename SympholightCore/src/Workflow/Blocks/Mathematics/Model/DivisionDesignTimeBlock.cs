/*
 * Design-time division block that shows "a / b" as its display name, using values from
 * GatherInputValues. The name is refreshed at construction, on any property change, after an input
 * switches between port and property, and whenever a subscribed port value changes.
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

    internal class DivisionDesignTimeBlock : CommonMathDesignTimeBlock
    {
        public DivisionDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, DivisionBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance)
        {
            this.UpdateTargetDisplayName(this.GatherInputValues());
        }


        /// <summary>
        /// The name is refreshed before the base handles the change. Because division has no
        /// input-count property, the base does not resize here.
        /// </summary>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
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
            this.UpdateTargetDisplayName(this.GatherInputValues());
        }

        /// <summary>
        /// Only 0 or 2 values change the name. For example, [6, 3] gives "6 / 3" and an empty list
        /// gives "0 / 1". A single value, for instance when a port has no runtime value yet, leaves
        /// the previous name in place.
        /// </summary>
        private void UpdateTargetDisplayName(List<double> values)
        {
            if (values.Count == 0)
            {
                this.TargetDisplayName = "0 / 1";
            }

            if (values.Count == 2)
            {
                this.TargetDisplayName = string.Format("{0} / {1}", values[0], values[1]);
            }
        }
    }
}
