/*
 * Fires an event-out trigger once per time-of-day window on days picked by a once, daily, weekly
 * or monthly rule, and its factory hands each block the same date-time provider. Each timer tick
 * calls ExecTimespan, which asks IsTimespanValid whether now lies inside the configured
 * start-to-end window on a selected day. The answer drives a three-state field, so the event fires
 * at most once while the window stays valid and the trigger re-arms only when a tick finds the
 * window invalid. The Enable port gates firing, and if it was off at the valid tick, RunInternal
 * retries the pending event.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
// ReSharper disable PossibleInvalidOperationException

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// Passes the provider given here to every TimeTriggerRuntimeBlock it creates, so they all read
    /// time from the same source.
    /// </summary>
    sealed class TimeTriggerRuntimeBlockFactory : RuntimeBlockFactory
    {
        readonly IDateTimeProvider _dateTimeProvider;

        public TimeTriggerRuntimeBlockFactory(IDateTimeProvider dateTimeProvider)
            : base(TimeTriggerBlock.Type)
        {
            _dateTimeProvider = dateTimeProvider;
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new TimeTriggerRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, _dateTimeProvider);
        }
    }

    class TimeTriggerRuntimeBlock : RuntimeBlock
    {
        /// <summary>
        /// WaitForNewEvent means armed, FireEvent means the window is valid but the event has not
        /// gone out yet (for example because Enable was off), and EventFired blocks repeats until
        /// the window ends.
        /// </summary>
        enum TriggerEventState
        {
            WaitForNewEvent,
            FireEvent,
            EventFired,
        }

        private readonly IDateTimeProvider _dateTimeProvider;

        readonly RuntimeEventOutPort _trigger;
        readonly RuntimeObjectDataPort _nextEventDateTime;

        readonly EnumRuntimeBlockProperty<Period> _propertyPeriod;

        readonly DateTimeRuntimeBlockProperty _propertySpecificDate;

        readonly Int64RuntimeBlockProperty _propertyDayPeriod;
        readonly DateTimeRuntimeBlockProperty _propertyDayPeriodStart;

        readonly Int64RuntimeBlockProperty _propertyWeekPeriod;
        readonly Int64RuntimeBlockProperty _propertySpecificWeekdays;

        readonly Int64RuntimeBlockProperty _propertySpecificMonths;
        readonly BoolRuntimeBlockProperty _propertyMonthlyUsesSpecificDays;

        readonly Int64RuntimeBlockProperty _propertyMonthOrdinal;
        readonly Int64RuntimeBlockProperty _propertySpecificDays;
        readonly Int64RuntimeBlockProperty _propertyMonthSpecificWeekdays;

        readonly DayTimeRuntimeBlockProperty _propertyStartTime;
        readonly DayTimeRuntimeBlockProperty _propertyEndTime;

        TriggerEventState _currentTriggerEventState = TriggerEventState.WaitForNewEvent;

        public TimeTriggerRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, IDateTimeProvider dateTimeProvider)
            : base(owner, notifyInitialized, TimeTriggerBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, null)
        {
            _dateTimeProvider = dateTimeProvider;

            _trigger = (RuntimeEventOutPort)GetPort(TimeTriggerBlock.Trigger);
            _nextEventDateTime = GetPort(TimeTriggerBlock.NextEventDateTime) as RuntimeObjectDataPort;

            _propertyPeriod = (EnumRuntimeBlockProperty<Period>)GetProperty(TimeConfigurableBlock.PropertyPeriod);
            _propertySpecificDate = (DateTimeRuntimeBlockProperty)GetProperty(TimeConfigurableBlock.PropertySpecificDate);
            _propertyDayPeriod = (Int64RuntimeBlockProperty)GetProperty(TimeConfigurableBlock.PropertyDayPeriod);
            _propertyDayPeriodStart = (DateTimeRuntimeBlockProperty)GetProperty(TimeConfigurableBlock.PropertyDayPeriodStart);
            _propertyWeekPeriod = (Int64RuntimeBlockProperty)GetProperty(TimeConfigurableBlock.PropertyWeekPeriod);
            _propertySpecificWeekdays = (Int64RuntimeBlockProperty)GetProperty(TimeConfigurableBlock.PropertySpecificWeekdays);
            _propertySpecificMonths = (Int64RuntimeBlockProperty)GetProperty(TimeConfigurableBlock.PropertySpecificMonths);
            _propertyMonthlyUsesSpecificDays = (BoolRuntimeBlockProperty)GetProperty(TimeConfigurableBlock.PropertyMonthlyUsesSpecificDays);
            _propertyMonthOrdinal = (Int64RuntimeBlockProperty)GetProperty(TimeConfigurableBlock.PropertyMonthOrdinal);
            _propertySpecificDays = (Int64RuntimeBlockProperty)GetProperty(TimeConfigurableBlock.PropertySpecificDays);
            _propertyMonthSpecificWeekdays = (Int64RuntimeBlockProperty)GetProperty(TimeConfigurableBlock.PropertyMonthSpecificWeekdays);
            _propertyStartTime = (DayTimeRuntimeBlockProperty)GetProperty(TimeConfigurableBlock.PropertyStartTime);
            _propertyEndTime = (DayTimeRuntimeBlockProperty)GetProperty(TimeConfigurableBlock.PropertyEndTime);
        }

        /// <summary>
        /// Only retries a pending FireEvent state, and always reports completion with no blocks to
        /// wait for.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            FireTriggerEvent();

            return true;
        }

        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            ExecTimespan();
        }

        /// <summary>
        /// Fires only in the FireEvent state and only when the Enable port exists and reads true; a
        /// missing port gives a null state and nothing fires. The state moves to EventFired before
        /// the event goes out, so any call made while it propagates finds EventFired and does not
        /// fire again.
        /// </summary>
        private void FireTriggerEvent()
        {
            var enablePort = GetPort<bool, bool>(DeactivatableBlock.Enable);
            bool? enablePortState = enablePort?.CurrentValue;

            if (_currentTriggerEventState == TriggerEventState.FireEvent && enablePortState.HasValue && enablePortState.Value)
            {
                _currentTriggerEventState = TriggerEventState.EventFired;

                _trigger.FireEvent();
                NextTimeTriggerChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler NextTimeTriggerChanged;

        /// <summary>
        /// The first valid tick moves WaitForNewEvent to FireEvent and tries to fire, later valid
        /// ticks do nothing, and any invalid tick re-arms the trigger for the next window.
        /// </summary>
        private void ExecTimespan()
        {
            if (IsTimespanValid())
            {
                if (_currentTriggerEventState == TriggerEventState.WaitForNewEvent)
                {
                    _currentTriggerEventState = TriggerEventState.FireEvent;
                    FireTriggerEvent();
                }
                return;
            }

            _currentTriggerEventState = TriggerEventState.WaitForNewEvent;
        }

        /// <summary>
        /// Checks the time-of-day window first, then the period rule; a period value outside the
        /// four handled cases is never valid.
        /// </summary>
        private bool IsTimespanValid()
        {
            Period period = _propertyPeriod.Value;

            var startDateTime = _dateTimeProvider.Now.Date.Add(_propertyStartTime.Value.TimeOfDay);
            var endDateTime = _dateTimeProvider.Now.Date.Add(_propertyEndTime.Value.TimeOfDay);
            // An end at or before the start means the window crosses midnight, so the end moves to
            // the next day: start 22:00 and end 06:00 give today 22:00 to tomorrow 06:00.
            if (endDateTime <= startDateTime)
                endDateTime = endDateTime.AddDays(1);

            if (_dateTimeProvider.Now < startDateTime)
                return false;

            // Listeners of NextTimeTriggerChanged are notified on every tick that lands after the
            // window end, not only the first.
            if (_dateTimeProvider.Now > endDateTime)
            {
                NextTimeTriggerChanged?.Invoke(this, EventArgs.Empty);
                return false;
            }

            DateTime dayStartTime = _propertyDayPeriodStart.Value;

            switch (period)
            {
                case Period.Once:
                    return IsOnceValid();
                case Period.Daily:
                    return IsDailyPeriodValid(dayStartTime);
                case Period.Weekly:
                    return IsWeeklyPeriodValid(dayStartTime);
                case Period.Monthly:
                    return IsMonthlyPeriodValid();
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Compares calendar dates only, so the time of day stored in the specific date is ignored.
        /// </summary>
        private bool IsOnceValid()
        {
            return _propertySpecificDate.Value.Date == _dateTimeProvider.Now.Date;
        }

        /// <summary>
        /// Counts days from the start to today and accepts days that are a multiple of the
        /// frequency; a frequency below 1 accepts every day. Example with start Jan 1 and frequency
        /// 3: Jan 10 gives offset 9 and 9 % 3 = 0, so it is valid, while Jan 11 gives 10 and is
        /// not.
        /// </summary>
        private bool IsDailyPeriodValid(DateTime dayStartTime)
        {
            var dayFrequency = (int)_propertyDayPeriod.Value;
            // The start may carry a time of day, so the difference is fractional: Jan 1 08:00 to
            // Jan 10 00:00 is 8.67 days, which rounds to 9, and the added 0.25 is dropped by the
            // int cast.
            var dayOffset = (int)(Math.Round((_dateTimeProvider.Now.Date - dayStartTime).TotalDays) + 0.25);
            if (dayFrequency < 1)
            {
                return true;
            }

            return dayOffset % dayFrequency == 0;
        }

        /// <summary>
        /// Finds the Monday of the start week and of the current week and counts the whole weeks
        /// between them. On every frequency-th week, or every week if the frequency is below 1,
        /// today is accepted if its weekday bit is set: bit 0 is Monday through bit 6 Sunday, so
        /// mask 5 selects Monday and Wednesday.
        /// </summary>
        private bool IsWeeklyPeriodValid(DateTime dayStartTime)
        {
            var weekFrequency = (int)_propertyWeekPeriod.Value;
            var specificDaysOfWeek = (int)_propertySpecificWeekdays.Value;

            // align starttime to monday
            DateTime normalizedStartMondayTime = dayStartTime;
            while (normalizedStartMondayTime.DayOfWeek != DayOfWeek.Monday)
            {
                // Each step goes back 23.5 hours, less than a day, so no Monday is skipped. From
                // Wednesday 00:00 it reaches Tuesday 00:30 and then Monday 01:00, and .Date below
                // trims that to Monday 00:00.
                normalizedStartMondayTime = normalizedStartMondayTime.Subtract(new TimeSpan(23, 30, 0));
            }
            normalizedStartMondayTime = normalizedStartMondayTime.Date;

            // align 'Now' to monday
            DateTime normalizedNowMondayTime = _dateTimeProvider.Now.Date;
            while (normalizedNowMondayTime.DayOfWeek != DayOfWeek.Monday)
            {
                normalizedNowMondayTime = normalizedNowMondayTime.Subtract(new TimeSpan(23, 30, 0));
            }
            normalizedNowMondayTime = normalizedNowMondayTime.Date;

            // Both dates are Mondays at midnight, so the day difference is a multiple of 7; for
            // example, 14 days give week offset 2.
            var weekOffset = (int)(Math.Round((normalizedNowMondayTime - normalizedStartMondayTime).TotalDays / 7) + 0.25);

            if (weekFrequency < 1 || weekOffset % weekFrequency == 0)
            {
                switch (_dateTimeProvider.Now.Date.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        return (specificDaysOfWeek & 1) != 0;
                    case DayOfWeek.Tuesday:
                        return (specificDaysOfWeek & 2) != 0;
                    case DayOfWeek.Wednesday:
                        return (specificDaysOfWeek & 4) != 0;
                    case DayOfWeek.Thursday:
                        return (specificDaysOfWeek & 8) != 0;
                    case DayOfWeek.Friday:
                        return (specificDaysOfWeek & 16) != 0;
                    case DayOfWeek.Saturday:
                        return (specificDaysOfWeek & 32) != 0;
                    case DayOfWeek.Sunday:
                        return (specificDaysOfWeek & 64) != 0;
                }
            }

            return false;
        }

        /// <summary>
        /// The month bit must be set first, with bit 0 for January through bit 11 for December.
        /// After that, either the day-of-month bit decides (bit 0 for day 1 through bit 30 for day
        /// 31), or today's weekday bit must be set and today must be one of the selected
        /// occurrences of that weekday in the month.
        /// </summary>
        private bool IsMonthlyPeriodValid()
        {
            var specificMonth = (int)_propertySpecificMonths.Value;
            if ((specificMonth & 1 << (_dateTimeProvider.Now.Date.Month - 1)) == 0)
                return false;

            if (_propertyMonthlyUsesSpecificDays.Value)// Specific day of month
            {
                var specificDays = _propertySpecificDays.Value;
                return (specificDays & (1 << (_dateTimeProvider.Now.Date.Day - 1))) != 0;
            }

            // OR with specific weekday of month
            var monthOrdinal = (int)_propertyMonthOrdinal.Value;
            var monthSpecificWeekdays = (int)_propertyMonthSpecificWeekdays.Value;
            bool matchDayOfWeek = false;
            switch (_dateTimeProvider.Now.Date.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    matchDayOfWeek = (monthSpecificWeekdays & 1) != 0;
                    break;
                case DayOfWeek.Tuesday:
                    matchDayOfWeek = (monthSpecificWeekdays & 2) != 0;
                    break;
                case DayOfWeek.Wednesday:
                    matchDayOfWeek = (monthSpecificWeekdays & 4) != 0;
                    break;
                case DayOfWeek.Thursday:
                    matchDayOfWeek = (monthSpecificWeekdays & 8) != 0;
                    break;
                case DayOfWeek.Friday:
                    matchDayOfWeek = (monthSpecificWeekdays & 16) != 0;
                    break;
                case DayOfWeek.Saturday:
                    matchDayOfWeek = (monthSpecificWeekdays & 32) != 0;
                    break;
                case DayOfWeek.Sunday:
                    matchDayOfWeek = (monthSpecificWeekdays & 64) != 0;
                    break;
            }

            if (!matchDayOfWeek)
                return false;

            // Ordinal bits 0 to 3 select the first to fourth occurrence and bit 4 the last; the
            // result is true if any selected one matches, so mask 17 accepts both the first and
            // the last.
            bool invalid = false;
            for (int i = 0; i < 4; i++)
            {
                if ((monthOrdinal & 1 << i) != 0)
                {
                    invalid |= IsNthWeekdayOfMonth(i + 1);
                }
            }

            if ((monthOrdinal & 1 << 4) != 0)
            {
                invalid |= IsLastWeekdayOfMonth();
            }

            return invalid;
        }

        /// <summary>
        /// Today is the n-th occurrence of its weekday when going back n weeks leaves the month but
        /// going back n-1 weeks does not. For n = 2 on March 10, minus 14 days is February 24 and
        /// minus 7 is March 3, so March 10 is the second occurrence.
        /// </summary>
        private bool IsNthWeekdayOfMonth(int n)
        {
            var compareDate = _dateTimeProvider.Now.Date;
            compareDate = compareDate.Subtract(new TimeSpan(n * 7, 0, 0, 0));
            if (compareDate.Month != _dateTimeProvider.Now.Date.Month)
            {
                compareDate = _dateTimeProvider.Now.Date;
                compareDate = compareDate.Subtract(new TimeSpan((n - 1) * 7, 0, 0, 0));
                if (compareDate.Month == _dateTimeProvider.Now.Date.Month)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Today is the last occurrence of its weekday when the date one week later falls in
        /// another month; for example, March 28 plus 7 days is April 4.
        /// </summary>
        private bool IsLastWeekdayOfMonth()
        {
            var compareDate = _dateTimeProvider.Now.Date;
            compareDate = compareDate.Add(new TimeSpan(7, 0, 0, 0));
            return compareDate.Month != _dateTimeProvider.Now.Date.Month;
        }
    }
}
