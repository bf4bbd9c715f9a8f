/*
 * Design-time model of the time trigger block that computes its next firing time for display.
 * UpdateBlockInformation reads every schedule property and hands them, with the injected date-time
 * provider, to TimeConfigurableBlockCalculator. It then sets the display name and, for a real
 * result, the internal next-event property. It runs automatically after persisted properties are
 * loaded.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// DesignTimeBlock of the <see cref="TimeTriggerBlock"/>.
    /// </summary>
    /// <remarks>
    /// This class exposes several properties making it possible
    /// for the UI code to determine the next active date-time.
    /// UI can either use the internal design-time block properties
    /// or the output data port values.
    /// </remarks>
    public sealed class TimeTriggerDesignTimeBlock : DesignTimeBlock
    {
        private readonly IDateTimeProvider _dateTimeProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeTriggerDesignTimeBlock"/> class.
        /// </summary>
        public TimeTriggerDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, IDateTimeProvider dateTimeProvider)
            : base(owner, TimeTriggerBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
            // The provider is kept here and passed to the calculator on every
            // UpdateBlockInformation call.
            _dateTimeProvider = dateTimeProvider;
        }

        /// <summary>
        /// Within this class, only OnPropertiesLoaded calls this method.
        /// </summary>
        public void UpdateBlockInformation()
        {
            var nextEvent = TimeConfigurableBlockCalculator.UpdateBlockInformation(
                GetPropertyValue(TimeConfigurableBlock.PropertyPeriod),
                GetPropertyValue(TimeConfigurableBlock.PropertyDayPeriodStart),
                (int)GetPropertyValue(TimeConfigurableBlock.PropertyDayPeriod),
                (int)GetPropertyValue(TimeConfigurableBlock.PropertyWeekPeriod),
                (int)GetPropertyValue(TimeConfigurableBlock.PropertySpecificWeekdays),
                GetPropertyValue(TimeConfigurableBlock.PropertyStartTime),
                GetPropertyValue(TimeConfigurableBlock.PropertySpecificDate),
                (int)GetPropertyValue(TimeConfigurableBlock.PropertySpecificMonths),
                GetPropertyValue(TimeConfigurableBlock.PropertyMonthlyUsesSpecificDays),
                GetPropertyValue(TimeConfigurableBlock.PropertySpecificDays),
                GetPropertyValue(TimeConfigurableBlock.PropertyMonthOrdinal),
                GetPropertyValue(TimeConfigurableBlock.PropertyMonthSpecificWeekdays),
                _dateTimeProvider
                );
            // There are three outcomes: no result gives "No Next Trigger", a result in year 1
            // gives "No Set", and any later date is both shown and stored.
            if (nextEvent != null)
            {
                // Year 1 matches the default of InternalNextEventDateTime. In that case and in the
                // null case, the internal property keeps whatever value it held before.
                if (nextEvent.Value.Year > 1)
                {
                    TargetDisplayName = "Next Trigger at " + nextEvent.Value.ToShortDateString() + " " + nextEvent.Value.ToShortTimeString();
                    SetPropertyValue(TimeTriggerBlock.InternalNextEventDateTime, nextEvent.Value);
                }
                else
                {
                    TargetDisplayName = "No Set";
                }
            }
            else
            {
                TargetDisplayName = "No Next Trigger";
            }
        }

        protected override void OnPropertiesLoaded(IList<IPersistentWorkflowProperty> persistentProperties)
        {
            // Base loading runs first so the schedule properties hold their persisted values
            // before the next event is calculated from them.
            base.OnPropertiesLoaded(persistentProperties);

            UpdateBlockInformation();
        }
    }
}
