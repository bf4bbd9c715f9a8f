/*
 * Turns a scheduler event's timing settings into Quartz triggers and runs the event's begin or end
 * actions. OnReload unschedules the begin trigger key recorded earlier, builds a new begin trigger
 * through GetBeginTrigger and BuildTimeTrigger, and schedules the one job built in the constructor
 * with replace set. AddEndTrigger schedules a separate end trigger at a Duration after a given
 * begin fire time. Execute picks the begin or end actions by the name of the context's trigger and
 * runs those that are Quartz jobs, in order. HandleEventFired and HandleEventEnded send the call
 * to the listed target instances, or to every instance when none are listed.
 */
using Torverex.Automation.Properties;
using Torverex.DistributedData;
using Torverex.Model.Automation.Actions;
using Torverex.Model.Automation.Scheduler;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Torverex.Automation.Scheduler
{
    public sealed class SchedulerEventImplementation : SchedulerEvent, IJob, IDisposable
    {
        /// <summary>
        /// The same job object is rescheduled on every reload, so its key and data map persist
        /// across reloads.
        /// </summary>
        private readonly IJobDetail    _job;
        private readonly JobKey        _jobKey;
        private readonly ILogger       _logger;
        private readonly QuartzScheduler _scheduler;

        /// <summary>
        /// Set by GetBeginTrigger so that the next OnReload can unschedule the previous begin
        /// trigger before adding a new one.
        /// </summary>
        private TriggerKey? _triggerBeginKey;
        private TriggerKey? _triggerEndKey;

        public SchedulerEventImplementation(DistributedRepository owner, string type, string identifier,
                                            ILoggerFactory loggerFactory, ActionsRepository<MainAction> actionRepository,
                                            QuartzScheduler scheduler)
            : base(owner, type, identifier, actionRepository)
        {
            _logger    = loggerFactory.CreateLogger("SchedulerEvent");
            _scheduler = scheduler;

            // JobKey.Create takes the name first and the group second, so the job is named by the
            // event type and grouped by the event identifier.
            _jobKey = JobKey.Create(type, identifier);
            _job    = JobBuilder.Create<SchedulerJob>().WithIdentity(_jobKey).Build();

            _logger.Log(LogLevel.Information, "Scheduler job for scheduler event (" + Identifier + ") created.");
        }


        public void Dispose()
        {
            _logger.Log(LogLevel.Information, $"Scheduler job '{Name}' ({Identifier}) deleted.");
            // This needs a started scheduler, because Scheduler is null before StartScheduler and
            // after StopScheduler. Deleting a job in Quartz also removes its triggers.
            _scheduler.Scheduler.DeleteJob(_jobKey);
        }


        public async Task Execute(IJobExecutionContext context)
        {
            IJob[] actions;
            // The names "Begin" and "End" match the trigger keys built in GetBeginTrigger and
            // AddEndTrigger. Any other trigger name runs nothing.
            switch (context.Trigger.Key.Name)
            {
                case "Begin":

                    _logger.Log(LogLevel.Information,
                                "Executing 'begin' actions for scheduler event: " + Name);

                    // Only actions that implement IJob are kept. ToArray takes a snapshot, so the
                    // loop below runs over a fixed set.
                    actions = BeginActions.Values
                                          .Where(action => action is IJob)
                                          .Cast<IJob>()
                                          .ToArray();

                    break;
                case "End":

                    _logger.Log(LogLevel.Information,
                                "Executing 'end' actions for scheduler event: " + Name);

                    actions = EndActions.Values
                                        .Where(action => action is IJob)
                                        .Cast<IJob>()
                                        .ToArray();
                    break;
                default:
                    actions = Array.Empty<IJob>();
                    break;
            }


            // Each action is awaited before the next one starts, and all of them share the same
            // context. An exception ends the loop and skips the remaining actions.
            foreach (IJob action in actions)
                await action.Execute(context);
        }

        /// <summary>
        /// Returns null when nothing should fire: a one-time event whose begin has passed, an end
        /// time that is not in the future, or settings that BuildTimeTrigger rejects. The begin key
        /// is recorded even when null is returned.
        /// </summary>
        public ITrigger? GetBeginTrigger()
        {
            _triggerBeginKey = new TriggerKey("Begin", Identifier);

            TriggerBuilder triggerBuilder = TriggerBuilder.Create()
                                                          .WithIdentity(_triggerBeginKey);

            // Example: Period Once with a begin of 08:00 today, checked at 09:00, returns null, so
            // no begin trigger is scheduled.
            if (Period == Period.Once && BeginDateTime < DateTime.Now)
                return null;

            if (IsEndDateTimeValid(EndDateTime))
            {
                DateTime    dateStart = ConvertToLocalTime(BeginDateTime);
                DateTime?   dateEnd   = EndDateTime is null ? null : ConvertToLocalTime(EndDateTime.Value);

                // Moves a past start date forward to today and keeps its time of day. Example: a
                // begin of 10:00 three days ago adds three days and becomes 10:00 today. A
                // one-time event never reaches this with a past date, because it already returned
                // null above.
                if (dateStart.Date < DateTime.Now.Date)
                    dateStart = dateStart.Add(DateTime.Now.Date - dateStart.Date);

                // Rejected cases are a weekly event with no weekdays, a monthly event with day
                // zero, and a yearly event with day or month zero.
                if (!BuildTimeTrigger(triggerBuilder, dateStart, dateEnd, SpecificWeekdays))
                    return null;

                return triggerBuilder.Build();
            }

            return null;
        }


        /// <summary>
        /// Does nothing when Duration is null. Otherwise the end time is the begin fire time in
        /// local time plus Duration. Example: a begin fire time of 14:00 local with a 90-minute
        /// duration gives an end trigger at 15:30.
        /// </summary>
        public void AddEndTrigger(DateTimeOffset scheduledFireTimeUtcStartTrigger)
        {
            if (Duration is not null)
            {
                DateTime dateEnd = scheduledFireTimeUtcStartTrigger.LocalDateTime +
                                   Duration.ToTimeSpan();

                TriggerKey triggerEndKey = new("End", Identifier);

                TriggerBuilder triggerBuilder = TriggerBuilder.Create()
                                                              .WithIdentity(triggerEndKey)
                                                              .StartAt(dateEnd)
                                                              .WithSimpleSchedule(builder =>
                                                                                  {
                                                                                      // A simple schedule with no repeat count fires once,
                                                                                      // at dateEnd.
                                                                                      builder
                                                                                         .WithMisfireHandlingInstructionNextWithRemainingCount();
                                                                                  });

                ITrigger[] triggers = { triggerBuilder.Build() };

                try
                {
                    // Replace is true, so the job stored under the same key is replaced and stored
                    // together with this trigger. Wait blocks the caller and wraps any scheduling
                    // failure in an AggregateException.
                    _scheduler.Scheduler.ScheduleJob(_job, triggers, true).Wait();
                }
                catch (AggregateException aggregateException)
                {
                    // Failures are logged and not rethrown, so the caller continues without an end
                    // trigger.
                    foreach (Exception innerException in aggregateException.InnerExceptions)
                    {
                        _logger.Log(LogLevel.Critical,
                                    "Exception occurred while scheduling job '" + _job.Key.Name + "'",
                                    innerException);

                        _logger.Log(LogLevel.Critical,
                                    "Job '" + _job.Key.Name + "' will not be scheduled and actions not executed.");
                    }
                }
            }
        }


        public override void HandleEventEnded()
        {
            // An empty target list sends the call to every instance; otherwise it goes only to
            // each listed instance.
            if (TargetInstances.Count == 0)
            {
                InvokeEverywhere("HandleEventEnded");
                return;
            }

            foreach (Guid guid in TargetInstances)
                InvokeAt(guid, "HandleEventEnded");
        }

        public override void HandleEventFired()
        {
            // Routes the call the same way as HandleEventEnded.
            if (TargetInstances.Count == 0)
            {
                InvokeEverywhere("HandleEventFired");
                return;
            }

            foreach (Guid guid in TargetInstances)
                InvokeAt(guid, "HandleEventFired");
        }

        public override string ToString()
        {
            // Verbatim interpolated string: its line breaks and indentation are part of the
            // returned text.
            return @$"Event({Name})
    Identifier:       {Identifier}
    Last Modified:    {ModifiedDateTime}
    Begin:            {BeginDateTime}
    End:              {EndDateTime}
    Duration:         {Duration}
    Position:         {Position}
    Period:           {Period}
    Day Period:       {DayPeriod}
    Week Period:      {WeekPeriod}
    Specific Days:    {SpecificWeekdays}
    Monthly Rec. Day: {MonthlyReccuringDay}
    Yearly Rec. Day:  {YearlyReccuringDay}
    Yearly Rec. Mont: {YearlyReccuringMonth}";
        }

        /// <summary>
        /// Rebuilds the schedule from the current settings: the recorded begin trigger is
        /// unscheduled, a fresh begin trigger is built, and the job is scheduled again with it.
        /// </summary>
        protected override void OnReload()
        {
            _logger.Log(LogLevel.Trace, "Updating scheduler event triggers (OnReload()).");


            List<TriggerKey> triggerKeys = new List<TriggerKey>();

            if (_triggerBeginKey is not null)
                triggerKeys.Add(_triggerBeginKey);

            if (_triggerEndKey is not null)
                triggerKeys.Add(_triggerEndKey);

            // Skipped when no trigger key was recorded, as on the first reload.
            if (triggerKeys.Count > 0)
                _scheduler.Scheduler.UnscheduleJobs(triggerKeys);

            ITrigger?         triggerBegin = GetBeginTrigger();
            List<ITrigger>    triggers     = new();

            if (triggerBegin is not null)
                triggers.Add(triggerBegin);

            // Stored before scheduling, so the job that is stored carries the event identifier in
            // its data map.
            _job.JobDataMap.Put("SchedulerEventIdentifier", Identifier);

            try
            {
                // Uses the same blocking call and the same logging of failures as AddEndTrigger.
                _scheduler.Scheduler.ScheduleJob(_job, triggers.ToArray(), true).Wait();
            }
            catch (AggregateException aggregateException)
            {
                foreach (Exception innerException in aggregateException.InnerExceptions)
                {
                    _logger.Log(LogLevel.Critical,
                                "Exception occurred while scheduling job '" + _job.Key.Name + "'", innerException);

                    _logger.Log(LogLevel.Critical,
                                "Job '" + _job.Key.Name + "' will not be scheduled and actions not executed.");
                }
            }

            // The current UTC time is logged in RFC 1123 format ('R'), only when a begin trigger
            // was built.
            if (triggers.Count > 0)
                _logger.Log(LogLevel.Information, $"Current time: {DateTime.UtcNow:R}");
        }


        /// <summary>
        /// Maps the WeekDays flags to DayOfWeek values. None gives an empty array, which makes a
        /// weekly trigger fail in BuildTimeTrigger. AllWeekdays and Weekend match only as exact
        /// values; any other value is tested flag by flag, in order from Monday to Sunday. Example:
        /// Monday with Friday yields Monday, Friday.
        /// </summary>
        private static DayOfWeek[] BuildDaysOfWeek(WeekDays weekDays)
        {
            if (weekDays == WeekDays.None)
                return [];

            if (weekDays == WeekDays.AllWeekdays)
                return DailyTimeIntervalScheduleBuilder.AllDaysOfTheWeek.ToArray();

            if (weekDays == WeekDays.Weekend)
                return DailyTimeIntervalScheduleBuilder.SaturdayAndSunday.ToArray();

            List<DayOfWeek> daysOfWeek = new();

            if ((weekDays & WeekDays.Monday) == WeekDays.Monday)
                daysOfWeek.Add(DayOfWeek.Monday);

            if ((weekDays & WeekDays.Tuesday) == WeekDays.Tuesday)
                daysOfWeek.Add(DayOfWeek.Tuesday);

            if ((weekDays & WeekDays.Wednesday) == WeekDays.Wednesday)
                daysOfWeek.Add(DayOfWeek.Wednesday);

            if ((weekDays & WeekDays.Thursday) == WeekDays.Thursday)
                daysOfWeek.Add(DayOfWeek.Thursday);

            if ((weekDays & WeekDays.Friday) == WeekDays.Friday)
                daysOfWeek.Add(DayOfWeek.Friday);

            if ((weekDays & WeekDays.Saturday) == WeekDays.Saturday)
                daysOfWeek.Add(DayOfWeek.Saturday);

            if ((weekDays & WeekDays.Sunday) == WeekDays.Sunday)
                daysOfWeek.Add(DayOfWeek.Sunday);

            return daysOfWeek.ToArray();
        }

        /// <summary>
        /// Only relabels the kind as Local. The date and time digits are unchanged, so a value of
        /// kind UTC is read as local clock time without shifting.
        /// </summary>
        private static DateTime ConvertToLocalTime(DateTime dateTime)
        {
            return DateTime.SpecifyKind(dateTime, DateTimeKind.Local);
        }

        /// <summary>
        /// A missing end counts as valid and means the event has no end. Otherwise the end must lie
        /// after now.
        /// </summary>
        private static bool IsEndDateTimeValid(DateTime? dateTime)
        {
            return dateTime is null || dateTime > DateTime.Now;
        }

        /// <summary>
        /// Fills the builder for the event's Period and returns false when the settings cannot give
        /// a schedule.
        /// </summary>
        private bool BuildTimeTrigger(TriggerBuilder triggerBuilder, DateTime startTriggerTime,
                                            DateTime? endTriggerTime, WeekDays weekDays, bool isNextDay = false)
        {
            switch (Period)
            {
                // Fires once at the start time. Unlike the other periods, no end time is applied
                // here.
                case Period.Once:
                    triggerBuilder
                       .StartAt(startTriggerTime)
                       .WithSimpleSchedule(builder =>
                                           {
                                               builder.WithMisfireHandlingInstructionNextWithRemainingCount();
                                           });
                    break;
                case Period.Daily:
                    triggerBuilder
                       .StartAt(startTriggerTime);

                    if (endTriggerTime is not null)
                        triggerBuilder.EndAt(endTriggerTime);

                    // Every DayPeriod days at the start time of day; a daily time interval schedule
                    // rejects intervals above 24 hours, so a calendar interval is used.
                    triggerBuilder.WithCalendarIntervalSchedule(builder =>
                                                                 {
                                                                     // The interval is counted in the local time zone,
                                                                     // and missed firings are skipped until the next one.
                                                                     // Example: DayPeriod 2 with a start of 07:00 fires
                                                                     // at 07:00 every second day.
                                                                     builder
                                                                        .WithIntervalInDays(DayPeriod)
                                                                        .InTimeZone(TimeZoneInfo.Local)
                                                                        .WithMisfireHandlingInstructionDoNothing();
                                                                 });
                    break;

                case Period.Weekly:
                    DayOfWeek[] daysOfWeek = BuildDaysOfWeek(weekDays);

                    if (daysOfWeek.Length == 0)
                        return false;

                    triggerBuilder
                       .StartAt(startTriggerTime);

                    if (endTriggerTime is not null)
                        triggerBuilder.EndAt(endTriggerTime);

                    // A 24-hour interval that starts at the start time of day fires once a day,
                    // limited to the chosen weekdays. Example: a start of 18:30:00 with Monday and
                    // Wednesday fires at 18:30 on each of those days.
                    triggerBuilder.WithDailyTimeIntervalSchedule(builder =>
                                                                 {
                                                                     builder
                                                                        .StartingDailyAt(TimeOfDay.HourMinuteAndSecondOfDay(
                                                                             startTriggerTime.Hour,
                                                                             startTriggerTime.Minute, startTriggerTime.Second))
                                                                        .WithIntervalInHours(24)
                                                                        .OnDaysOfTheWeek(daysOfWeek)
                                                                        .WithMisfireHandlingInstructionDoNothing();
                                                                 });
                    break;
                case Period.Monthly:
                    int monthlyReccuringDay = MonthlyReccuringDay;
                    
                    // A day of zero produces no trigger.
                    if (monthlyReccuringDay == 0)
                        return false;

                    triggerBuilder
                       .StartAt(startTriggerTime);

                    if (endTriggerTime is not null)
                        triggerBuilder.EndAt(endTriggerTime);

                    // The cron fields are second, minute, hour, day of month, month and day of
                    // week, and '?' leaves the weekday open. Example: a start of 06:15:00 with day
                    // 15 gives "0 15 6 15 * ?", which fires at 06:15 on the 15th of each month.
                    string cronExpressionMonthly =
                        $"{startTriggerTime.Second} {startTriggerTime.Minute} {startTriggerTime.Hour} {monthlyReccuringDay} * ?";

                    triggerBuilder.WithSchedule(CronScheduleBuilder.CronSchedule(cronExpressionMonthly)
                                                                   .WithMisfireHandlingInstructionDoNothing());
                    break;
                case Period.Yearly:
                    // A zero day or a zero month produces no trigger.
                    if (YearlyReccuringDay == 0 || YearlyReccuringMonth == 0)
                        return false;

                    int dayOfMonth = YearlyReccuringDay;

                    triggerBuilder
                       .StartAt(startTriggerTime);

                    if (endTriggerTime is not null)
                        triggerBuilder.EndAt(endTriggerTime);

                    // Example: a start of 20:00:00 with day 24 and month 12 gives "0 0 20 24 12
                    // ?", which fires once a year.
                    string cronExpressionYearly =
                        $"{startTriggerTime.Second} {startTriggerTime.Minute} {startTriggerTime.Hour} {dayOfMonth} {YearlyReccuringMonth} ?";

                    triggerBuilder.WithSchedule(CronScheduleBuilder.CronSchedule(cronExpressionYearly)
                                                                   .WithMisfireHandlingInstructionDoNothing());
                    break;
            }

            return true;
        }
    }
}
