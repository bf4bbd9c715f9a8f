/*
 * Design-time periodic trigger block that shows its current interval as its target display name.
 */
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class PeriodicTriggerDesignTimeBlock : DesignTimeBlock
    {
        public PeriodicTriggerDesignTimeBlock(
                IDesignTimeWorkflowModel owner,
                double posX,
                double posY,
                Guid tabView,
                Guid blockId,
                WorkflowScheduleModes scheduleMode,
                Guid scheduleInstance)
                    : base(owner,
                        PeriodicTriggerBlock.Type,
                        posX,
                        posY,
                        tabView,
                        blockId,
                        scheduleMode,
                        scheduleInstance,
                        80)
        {
            // Initial label built from the stored interval; with the default it reads "Interval:
            // 1s".
            TargetDisplayName = string.Format("Interval: {0}s", GetPropertyValue<double, double>(PeriodicTriggerBlock.Interval));
        }

        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            // The base handling runs first, then the label is refreshed if the interval changed.
            base.OnPropertyChanged(property);

            if (property.Descriptor == PeriodicTriggerBlock.Interval)
            {
                // On change, the label uses the property's text form instead of string.Format on
                // the double.
                TargetDisplayName = "Interval: " + property.GetTextValue() + "s";
            }
        }
    }
}
