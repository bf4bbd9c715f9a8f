/*
 * Evaluates a time-of-day window together with a calendar rule, and writes the result, optionally
 * inverted, to its boolean result port on every run. The window comes from the start and end time
 * properties; an end that is not after the start makes the window span midnight. Outside the
 * window the result is false. Inside it, the period property picks the rule: one specific date,
 * every N days, selected weekdays every N weeks, or selected months with either specific days or
 * an ordinal weekday. All times come from the injected date/time provider.
 */
using System;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System.Collections.Generic;
using Torverex.Base.Utils;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal class TimeConditionRuntimeBlock : RuntimeBlock
    {
        private readonly IDateTimeProvider _dateTimeProvider;
        /// <summary>
        /// Raised at the end of every run, and also whenever the window's end has passed. A run
        /// after the end therefore raises it twice.
        /// </summary>
        public event EventHandler NextTimeTriggerChanged;
        
        private readonly RuntimeDataPort<bool> _portResult;
        private readonly BoolRuntimeBlockProperty _propertyInvert;

        private readonly EnumRuntimeBlockProperty<Period> _propertyPeriod;
        private readonly DateTimeRuntimeBlockProperty _propertySpecificDate;
        private readonly Int64RuntimeBlockProperty _propertyDayPeriod;
        private readonly DateTimeRuntimeBlockProperty _propertyDayPeriodStart;
        private readonly Int64RuntimeBlockProperty _propertyWeekPeriod;
        private readonly Int64RuntimeBlockProperty _propertySpecificWeekdays;
        private readonly Int64RuntimeBlockProperty _propertySpecificMonths;
        private readonly BoolRuntimeBlockProperty _propertyMonthlyUsesSpecificDays;
        private readonly Int64RuntimeBlockProperty _propertyMonthOrdinal;
        private readonly Int64RuntimeBlockProperty _propertySpecificDays;
        private readonly Int64RuntimeBlockProperty _propertyMonthSpecificWeekdays;
        private readonly DayTimeRuntimeBlockProperty _propertyStartTime;
        private readonly DayTimeRuntimeBlockProperty _propertyEndTime;

        public TimeConditionRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
            Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance, IDateTimeProvider dateTimeProvider) : base(owner, notifyInitialized,
            TimeConditionBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            // Each port and property is fetched once and cast to its concrete runtime type. A
            // descriptor of another runtime type makes the cast throw.
            _dateTimeProvider = dateTimeProvider;

            _portResult = GetPort<bool, bool>(TimeConditionBlock.Result);
            _propertyInvert = (BoolRuntimeBlockProperty)GetProperty<bool, bool>(TimeConditionBlock.PropertyInvert);

            _propertyPeriod = (EnumRuntimeBlockProperty<Period>)GetProperty<Period, Period>(TimeConfigurableBlock.PropertyPeriod);
            _propertySpecificDate = (DateTimeRuntimeBlockProperty)GetProperty<DateTime, DateTime>(TimeConfigurableBlock.PropertySpecificDate);
            _propertyDayPeriod = (Int64RuntimeBlockProperty)GetProperty<long, long>(TimeConfigurableBlock.PropertyDayPeriod);
            _propertyDayPeriodStart = (DateTimeRuntimeBlockProperty)GetProperty<DateTime, DateTime>(TimeConfigurableBlock.PropertyDayPeriodStart);
            _propertyWeekPeriod = (Int64RuntimeBlockProperty)GetProperty<long, long>(TimeConfigurableBlock.PropertyWeekPeriod);
            _propertySpecificWeekdays = (Int64RuntimeBlockProperty)GetProperty<long, long>(TimeConfigurableBlock.PropertySpecificWeekdays);
            _propertySpecificMonths = (Int64RuntimeBlockProperty)GetProperty<long, long>(TimeConfigurableBlock.PropertySpecificMonths);
            _propertyMonthlyUsesSpecificDays = (BoolRuntimeBlockProperty)GetProperty<bool, bool>(TimeConfigurableBlock.PropertyMonthlyUsesSpecificDays);
            _propertyMonthOrdinal = (Int64RuntimeBlockProperty)GetProperty<long, long>(TimeConfigurableBlock.PropertyMonthOrdinal);
            _propertySpecificDays = (Int64RuntimeBlockProperty)GetProperty<long, long>(TimeConfigurableBlock.PropertySpecificDays);
            _propertyMonthSpecificWeekdays = (Int64RuntimeBlockProperty)GetProperty<long, long>(TimeConfigurableBlock.PropertyMonthSpecificWeekdays);
            _propertyStartTime = (DayTimeRuntimeBlockProperty)GetProperty<DateTime, DateTime>(TimeConfigurableBlock.PropertyStartTime);
            _propertyEndTime = (DayTimeRuntimeBlockProperty)GetProperty<DateTime, DateTime>(TimeConfigurableBlock.PropertyEndTime);
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks,
            ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            // Every run recomputes the result from the clock, whatever started it.
            bool result;
            if (_propertyInvert.Value)
                result = !IsTimespanValid();
            else
                result = IsTimespanValid();
            _portResult.SetValueFromOwner(this, result);
            NextTimeTriggerChanged?.Invoke(this, EventArgs.Empty);

            return true;
        }

        private bool IsTimespanValid()
        {
            var periodType = _propertyPeriod.Value;
            var startTime = _dateTimeProvider.Now.Date.Add(_propertyStartTime.Value.TimeOfDay);
            // Only the time of day of each property is used, placed on today's date.
            var endTime = _dateTimeProvider.Now.Date.Add(_propertyEndTime.Value.TimeOfDay);

            //Handle transition between days: E.g. enabled from 8 AM till 5 AM next day
            if (endTime <= startTime)
            {
                // Example for 22:00 to 06:00: at 03:00 the start moves back to yesterday 22:00,
                // and at 23:00 the end moves forward to tomorrow 06:00. Equal times, such as 08:00
                // to 08:00, give a full 24-hour window either way.
                if (_dateTimeProvider.Now < endTime)
                    startTime = startTime.AddDays(-1);
                else
                    endTime = endTime.AddDays(1);
            }

            // Before the start time of the current window the result is false; an overnight
            // window that began yesterday, e.g. 22:00–06:00 checked at 03:00, starts yesterday.
            if (_dateTimeProvider.Now < startTime)
                return false;

            // The end is inclusive: exactly at the end time, the checks below still run.
            if (_dateTimeProvider.Now > endTime)
            {
                NextTimeTriggerChanged?.Invoke(this, EventArgs.Empty);

                return false;
            }

            // The period checks use the current calendar date. At 03:00 inside a window that
            // opened yesterday at 22:00, they test today's date.
            var dayPeriodStartTime = _propertyDayPeriodStart.Value;
            switch (periodType)
            {
                case Period.Once:
                    return IsOnceValid();
                case Period.Daily:
                    return IsDailyPeriodValid(dayPeriodStartTime);
                case Period.Weekly:
                    return IsWeeklyPeriodValid(dayPeriodStartTime);
                case Period.Monthly:
                    return IsMonthlyPeriodValid();
                // An unknown period value yields false.
                default:
                    return false;
            }
        }

        private bool IsOnceValid()
        {
            // Only dates are compared; the time of day of the specific date is dropped.
            return _propertySpecificDate.Value.Date == _dateTimeProvider.Now.Date;
        }

        private bool IsDailyPeriodValid(DateTime dayStartTime)
        {
            var dayPeriodInterval = (int)_propertyDayPeriod.Value;
            // Counts the days from the period start to today's midnight, rounded. Example: a start
            // at 10:00 four days ago gives 3.58, which rounds to 4, so with an interval of 2 today
            // matches.
            var today = (int)(Math.Round((_dateTimeProvider.Now.Date - dayStartTime).TotalDays) + 0.25);

            // An interval below 1 matches every day.
            if (dayPeriodInterval < 1)
            {
                return true;
            }

            return today % dayPeriodInterval == 0;
        }

        private bool IsWeeklyPeriodValid(DateTime dayStartTime)
        {
            var weekPeriodInterval = (int)_propertyWeekPeriod.Value;
            var daysOfCurrentWeek = (int)_propertySpecificWeekdays.Value;
            
            //Get start day of start-week
            var startWeek = dayStartTime;
            // The loop always ends on a Monday. A 23.5-hour step moves back one calendar day
            // unless the time is at or after 23:30, in which case the next step does. Date then
            // drops the drifted time.
            while (startWeek.DayOfWeek != DayOfWeek.Monday)
            {
                startWeek = startWeek.Subtract(TimeSpan.FromTicks(TimeSpan.TicksPerDay - TimeSpan.TicksPerMinute * 30)); //subtract more than 23h = subtract one day
            }
            startWeek = startWeek.Date;

            //Get start day of current-week
            var currentWeek = _dateTimeProvider.Now.Date;
            while (currentWeek.DayOfWeek != DayOfWeek.Monday)
            {
                currentWeek = currentWeek.Subtract(TimeSpan.FromTicks(TimeSpan.TicksPerDay - TimeSpan.TicksPerMinute * 30)); //subtract more than 23h = subtract one day
            }
            currentWeek = currentWeek.Date;

            // Counts whole weeks between the two Mondays. Example: 14 days gives 2, which matches
            // an interval of 1 or 2 but not 3.
            var weekResult = (int)(Math.Round((currentWeek - startWeek).TotalDays / 7.0) + 0.25);

            if (weekPeriodInterval < 1 || weekResult % weekPeriodInterval == 0)
            {
                // Weekday bits run from Monday at 0x01 to Sunday at 0x40. Example: 0x15 selects
                // Monday, Wednesday and Friday.
                switch (_dateTimeProvider.Now.Date.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        return ((daysOfCurrentWeek & 0x01) != 0);
                    case DayOfWeek.Tuesday:
                        return ((daysOfCurrentWeek & 0x02) != 0);
                    case DayOfWeek.Wednesday:
                        return ((daysOfCurrentWeek & 0x04) != 0);
                    case DayOfWeek.Thursday:
                        return ((daysOfCurrentWeek & 0x08) != 0);
                    case DayOfWeek.Friday:
                        return ((daysOfCurrentWeek & 0x10) != 0);
                    case DayOfWeek.Saturday:
                        return ((daysOfCurrentWeek & 0x20) != 0);
                    case DayOfWeek.Sunday:
                        return ((daysOfCurrentWeek & 0x40) != 0);
                    default:
                        break;
                }
            }

            return false;
        }

        private bool IsMonthlyPeriodValid()
        {
            int selectedMonths = (int)_propertySpecificMonths.Value;
            // Month bits run from January at bit 0 to December at bit 11.
            if ((selectedMonths & (1 << (_dateTimeProvider.Now.Date.Month -1))) == 0)
                return false;

            if (_propertyMonthlyUsesSpecificDays.Value)
            {
                //specific day of month selected
                var selectedDays = _propertySpecificDays.Value;
                // Shift binds more loosely than subtraction, so day 1 tests bit 0 and day 31 tests
                // bit 30.
                return (selectedDays & (1 << _dateTimeProvider.Now.Date.Day - 1)) != 0;
            }

            //ordinal & weekday selected
            var ordinal = (int) _propertyMonthOrdinal.Value;
            // Ordinal bits 0 to 3 pick the first to fourth occurrence, and bit 4 picks the last.
            // Weekday bits use the same Monday-first layout as the weekly rule. Example: ordinal
            // 0x12 with weekday 0x10 matches the second and the last Friday.
            var weekday = (int) _propertyMonthSpecificWeekdays.Value;

            bool specificWeekdayMatches = false;
            switch (_dateTimeProvider.Now.Date.DayOfWeek)
            {
            case DayOfWeek.Monday:
                specificWeekdayMatches = (weekday & (1 << 0)) != 0;
                break;
            case DayOfWeek.Tuesday:
                specificWeekdayMatches = (weekday & (1 << 1)) != 0;
                break;
            case DayOfWeek.Wednesday:
                specificWeekdayMatches = (weekday & (1 << 2)) != 0;
                break;
            case DayOfWeek.Thursday:
                specificWeekdayMatches = (weekday & (1 << 3)) != 0;
                break;
            case DayOfWeek.Friday:
                specificWeekdayMatches = (weekday & (1 << 4)) != 0;
                break;
            case DayOfWeek.Saturday:
                specificWeekdayMatches = (weekday & (1 << 5)) != 0;
                break;
            case DayOfWeek.Sunday:
                specificWeekdayMatches = (weekday & (1 << 6)) != 0;
                break;
            }
            if (!specificWeekdayMatches)
                return false;

            bool matchingOrdinalDay = false;

            // Check if a weekday of the nth ordinal matches.
            for (int traversal = 0; traversal < 4; traversal++)
            {
                if (((ordinal & (1 << traversal))) != 0)
                    if (IsNthWeekdayOfMonth(traversal + 1))
                        matchingOrdinalDay = true;
            }

            // Check the last negative ordinal-day of the month.
            if ((ordinal & (1 << 4)) != 0)
                if (IsLastWeekdayOfMonth())
                    matchingOrdinalDay = true;

            // Several ordinals may be set, and one match is enough.
            return matchingOrdinalDay;
        }

        private bool IsNthWeekdayOfMonth(int n)
        {
            //Do as the touch controllers do:
            //Check the last weekday of WeekStart(n) then checks last weekday of WeekStart(n-1)
            //  ---> If month is different had to be in previous week then return true.
            //Lastly return false default.
            var weekStart = _dateTimeProvider.Now.Date.Subtract(TimeSpan.FromDays(n * 7)).Month;
            // True when today is day 7(n-1)+1 to 7n of the month. Example: for n = 2 and day 10,
            // 14 days back is in the previous month and 7 days back is in this one, so it matches.
            // Day 15 fails because 14 days back is still this month. For n = 1 the inner check
            // compares today with itself.
            if (weekStart != _dateTimeProvider.Now.Date.Month)
            {
                if (_dateTimeProvider.Now.Date.Subtract(TimeSpan.FromDays((n - 1) * 7)).Month ==
                    _dateTimeProvider.Now.Date.Month)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True in the last seven days of the month. Example: in a 30-day month, day 24 qualifies
        /// because a week later falls in the next month, while day 23 does not.
        /// </summary>
        private bool IsLastWeekdayOfMonth()
        {
            //Do as the touch controllers do:
            //Check the last weekday of NOW as follows:
            //  ---> If month is different it is been the last weekday of month.
            //Lastly return false default.
            return _dateTimeProvider.Now.Date.Add(TimeSpan.FromDays(7)).Month != _dateTimeProvider.Now.Date.Month;
        }
    }
}
