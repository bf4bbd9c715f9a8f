using Torverex.Model.Automation.Scheduler;
using System;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler
{
    /// <summary>
    /// Information about a <see cref="SchedulerEvent"/> object.
    /// </summary>
    public class SchedulerEventInfoInput
    {
        /// <summary>
        /// Needed by model binding and the JSON serializer; every property keeps its default until
        /// the request body fills it.
        /// </summary>
        public SchedulerEventInfoInput() { }

        /// <summary>
        /// Creates a new instance of <see cref="SchedulerEventInfoInput"/> class.
        /// </summary>
        /// <param name="schedulerEvent"><see cref="SchedulerEvent"/> object to be used to create <see cref="SchedulerEventInfoInput"/> object.</param>
        public SchedulerEventInfoInput(SchedulerEvent schedulerEvent)
        {
            // A plain field-by-field copy; any property added here must also be copied or clients
            // will receive its default value.
            Name = schedulerEvent.Name;
            Description = schedulerEvent.Description;
            Period = schedulerEvent.Period;
            BeginDateTime = schedulerEvent.BeginDateTime;
            EndDateTime = schedulerEvent.EndDateTime;
            ModifiedDateTime = schedulerEvent.ModifiedDateTime;
            DayPeriod = schedulerEvent.DayPeriod;
            WeekPeriod = schedulerEvent.WeekPeriod;
            // The weekday flags are exposed as their raw bit mask so clients see a plain number;
            // casting back to the enum turns any bit combination into a value, including ones with
            // no named flag.
            SpecificWeekdays = (uint)schedulerEvent.SpecificWeekdays;
            // The recurrence fields are copied whatever the Period is, so fields unused by the
            // current Period still carry their stored values.
            MonthlyReccuringDay = schedulerEvent.MonthlyReccuringDay;
            YearlyReccuringDay = schedulerEvent.YearlyReccuringDay;
            YearlyReccuringMonth = schedulerEvent.YearlyReccuringMonth;
            // Duration is copied even when EndDateTime is set, so both can arrive together.
            Duration = schedulerEvent.Duration;
        }

        /// <summary>
        /// Name of <see cref="SchedulerEvent"/> object.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Description of <see cref="SchedulerEvent"/> object.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Time period to execute the event.
        /// </summary>
        public Period Period { get; set; }

        /// <summary>
        /// Start date and time to considered to calculate the periods.
        /// </summary>
        public DateTime BeginDateTime { get; set; }

        /// <summary>
        /// If an end date was set, then the event will no longer executed.
        /// </summary>
        public DateTime? EndDateTime { get; set; }

        /// <summary>
        /// Date and time of last modification. The last modified event is use to be executed.
        /// </summary>
        public DateTime ModifiedDateTime { get; set; }

        /// <summary>
        /// Indicate the day difference if Period is set to "PeriodDays".
        /// </summary>
        public int DayPeriod { get; set; }

        /// <summary>
        /// Indicate the week difference if Period is set to "PeriodWeeks", for example, each 4 weeks.
        /// </summary>
        public int WeekPeriod { get; set; }

        /// <summary>
        /// Set which days of the week to execute (mask field is use).
        /// </summary>
        public uint SpecificWeekdays { get; set; }

        /// <summary>
        /// Set which day of the month to execute the event.
        /// </summary>
        public int MonthlyReccuringDay { get; set; }

        /// <summary>
        /// Set which day of the year to execute the event.
        /// </summary>
        public int YearlyReccuringDay { get; set; }

        /// <summary>
        /// Set which month of the year to execute the event.
        /// </summary>
        public int YearlyReccuringMonth { get; set; }

        /// <summary>
        /// If an end time is not set, this is the time in which the event will be executed.
        /// </summary>
        public Time Duration { get; set; }
    }
}
