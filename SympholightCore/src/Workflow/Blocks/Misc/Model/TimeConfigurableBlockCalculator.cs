/*
 * Computes the next moment at which a timer block should fire, or null when no future moment is
 * found, for one-off, daily, weekly and monthly schedules. UpdateBlockInformation picks the
 * calculator for the period. Each calculator narrows the schedule down to a candidate calendar day
 * and passes it to ValidateTime, which adds the start time's hour, minute and second and keeps the
 * result only if it lies strictly after the provider's current time. Weekdays, months, days of the
 * month and monthly ordinals arrive as bitmasks, with bit 0 standing for Monday, January, the 1st
 * and "first" respectively. The current time is read only through the passed IDateTimeProvider,
 * and no state is kept between calls.
 */
using System;
using Torverex.Base.Utils;
using SympholightCore.Workflow.Blocks.Data;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal static class TimeConfigurableBlockCalculator
    {
        /// <summary>
        /// This method calculates the next possible trigger for a TimerBlock
        /// </summary>
        /// <param name="period">block's Period</param>
        /// <param name="periodStart">block's periodStart</param>
        /// <param name="dayPeriod">block's dayPeriod</param>
        /// <param name="startTime">block's startTime</param>
        /// <param name="specificDate">block's specificDate</param>
        /// <param name="dateTimeProvider">dateTimeProvider for mocking</param>
        /// <param name="usesSpecificDays">for monthly</param>
        /// <param name="specificDays">for monthly</param>
        /// <param name="monthOrdinal">for monthly</param>
        /// <param name="specificMonths">for monthly</param>
        /// <param name="monthSpecificWeekdays">for monthly</param>
        /// <returns>returns the next possible trigger for a timerblock.</returns>
        public static DateTime? UpdateBlockInformation(
            Period period,
            DateTime periodStart,
            int dayPeriod,
            int weekPeriod,
            int specificWeekDays,
            DateTime startTime,
            DateTime specificDate,
            int specificMonths,
            bool usesSpecificDays,
            long specificDays,
            long monthOrdinal,
            long monthSpecificWeekdays,
            IDateTimeProvider dateTimeProvider)
        {
            switch (period)
            {
                case Period.Once:
                    return CreateBlockExecutionInformationOnce(specificDate, startTime, dateTimeProvider);
                case Period.Daily:
                    return CreateBlockExecutionInformationDaily(periodStart, dayPeriod, startTime, dateTimeProvider);
                case Period.Weekly:
                    // The weekly calculator gets today's date at midnight as the week to search
                    // from, while periodStart anchors which weeks count as active.
                    var weekStart = dateTimeProvider.Now.Date;
                    return CreateBlockExecutionInformationWeekly(
                        weekStart, weekPeriod, specificWeekDays, periodStart, startTime, dateTimeProvider);
                case Period.Monthly:
                    // The monthly calculator takes no period start: months are chosen by bitmask
                    // alone, and the search always begins in the current month.
                    return CreateBlockExecutionInformationMonthly(
                        startTime, specificMonths, usesSpecificDays, specificDays, monthOrdinal, monthSpecificWeekdays, dateTimeProvider);
                // Any period value without a calculator gives no trigger.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Turns the month bitmask into twelve flags, with January at index 0. It then hands the
        /// search to the day-of-month routine or the weekday-ordinal routine, depending on
        /// usesSpecificDays.
        /// </summary>
        private static DateTime? CreateBlockExecutionInformationMonthly(
            DateTime startTime,
            int specificMonths,
            bool usesSpecificDays,
            long specificDays,
            long monthOrdinal,
            long monthSpecificWeekdays,
            IDateTimeProvider dateTimeProvider)
        {
            var now = dateTimeProvider.Now.Date;
            // Zero-based index into selectedMonths, e.g. 0 for January and 11 for December.
            var startingMonth = now.Month - 1;
            var year = now.Year;

            var selectedMonths = new bool[12];
            for (var i = 0; i < selectedMonths.Length; i++)
            {
                // Only bits 0 to 11 are read. For example, 2053 (bits 0, 2 and 11) selects
                // January, March and December.
                if ((specificMonths & (1 << i)) != 0)
                {
                    selectedMonths[i] = true;
                }
            }

            if (usesSpecificDays)
            {
                return CalculateTriggerDateForSpecificDays(
                    startingMonth, selectedMonths, year, now, startTime, specificDays, dateTimeProvider);
            }

            return CalculateTriggerDateForDaysOfWeek(startingMonth, selectedMonths, year, now, startTime, monthOrdinal, monthSpecificWeekdays, dateTimeProvider);
        }

        /// <summary>
        /// Finds the earliest day, from today on, that falls in a selected month, is a selected
        /// weekday and sits in a selected week-of-month ordinal. That day is returned with the
        /// start time if the moment is still ahead. Months are visited in order, then days within
        /// each month, so the first match found wins.
        /// </summary>
        private static DateTime? CalculateTriggerDateForDaysOfWeek(int month, bool[] selectedMonths, int year, DateTime today, DateTime startTime, long monthOrdinal, long monthSpecificWeekdays, IDateTimeProvider dateTimeProvider)
        {
            var selectedDaysOfWeek = GetDayOfWeekValuesFromBitmaskValue(monthSpecificWeekdays);
            // Five ordinal flags: indexes 0 to 3 mean the first to fourth occurrence of a weekday
            // (days 1–7, 8–14, 15–21, 22–28), and index 4 means the last occurrence.
            var selectedMonthOrdinals = new bool[5];
            for (var i = 0; i < selectedMonthOrdinals.Length; i++)
            {
                if ((monthOrdinal & (1 << i)) != 0)
                {
                    selectedMonthOrdinals[i] = true;
                }
            }

            var currentMonth = month;

            // Thirteen passes let the search come back to the starting month one year later, e.g.
            // when only the current month is selected but its matching day has already gone by.
            for (int index = 0; index < selectedMonths.Length + 1; index++)
            {
                // Stepping past December wraps to January of the next year, so from then on
                // searches start at day 1.
                if (currentMonth >= selectedMonths.Length)
                {
                    currentMonth = 0;
                    year++;
                }

                if (selectedMonths[currentMonth])
                {
                    var currentSearchMonth = currentMonth + 1;
                    // Only the current month of the current year starts at today; every other
                    // month starts at day 1, so days before today are never examined.
                    var searchFromDay = currentSearchMonth == today.Month && year == today.Year ? today.Day : 1;
                    var searchDate = new DateTime(year, currentSearchMonth, searchFromDay);
                    // Monday-based weekday index (0..6), advanced together with the day so that it
                    // stays matched to searchDate.
                    var searchFromDayOfWeekIndex = GetWeekDayIndex(searchDate.DayOfWeek);

                    // Runs at most as many times as the month has days; the check below ends it
                    // sooner when the search started after day 1.
                    for (var j = 0; j < DateTime.DaysInMonth(year, currentSearchMonth); j++)
                    {
                        var dayOfMonthIndex = searchFromDay + j;
                        if (dayOfMonthIndex > DateTime.DaysInMonth(year, currentSearchMonth))
                        {
                            break;
                        }

                        searchDate = new DateTime(year, currentSearchMonth, dayOfMonthIndex);
                        // Wraps from Sunday (6) back to Monday (0).
                        if (searchFromDayOfWeekIndex == selectedDaysOfWeek.Length)
                        {
                            searchFromDayOfWeekIndex = 0;
                        }

                        if (selectedDaysOfWeek[searchFromDayOfWeekIndex])
                        {
                            for (var k = 0; k < selectedMonthOrdinals.Length; k++)
                            {
                                if (selectedMonthOrdinals[k])
                                {
                                    switch (k)
                                    {
                                        case 0: // first
                                            // Days 1 to 7 hold the first occurrence of every
                                            // weekday. If ValidateTime rejects the day because its
                                            // time has passed, the search keeps going.
                                            if (GetWeekDayByIndex(searchFromDayOfWeekIndex) == searchDate.DayOfWeek && searchDate.Day <= 7)
                                            {
                                                var triggerDate = ValidateTime(year, currentSearchMonth, searchDate.Day, startTime, dateTimeProvider);
                                                if (triggerDate.HasValue)
                                                {
                                                    return triggerDate;
                                                }
                                            }

                                            break;
                                        case 1: // second
                                            if (GetWeekDayByIndex(searchFromDayOfWeekIndex) == searchDate.DayOfWeek && searchDate.Day > 7 && searchDate.Day <= 14)
                                            {
                                                var triggerDate = ValidateTime(year, currentSearchMonth, searchDate.Day, startTime, dateTimeProvider);
                                                if (triggerDate.HasValue)
                                                {
                                                    return triggerDate;
                                                }
                                            }

                                            break;
                                        case 2: // third
                                            if (GetWeekDayByIndex(searchFromDayOfWeekIndex) == searchDate.DayOfWeek && searchDate.Day > 14 && searchDate.Day <= 21)
                                            {
                                                var triggerDate = ValidateTime(year, currentSearchMonth, searchDate.Day, startTime, dateTimeProvider);
                                                if (triggerDate.HasValue)
                                                {
                                                    return triggerDate;
                                                }
                                            }

                                            break;
                                        case 3: // fourth
                                            if (GetWeekDayByIndex(searchFromDayOfWeekIndex) == searchDate.DayOfWeek && searchDate.Day > 21 && searchDate.Day <= 28)
                                            {
                                                var triggerDate = ValidateTime(year, currentSearchMonth, searchDate.Day, startTime, dateTimeProvider);
                                                if (triggerDate.HasValue)
                                                {
                                                    return triggerDate;
                                                }
                                            }

                                            break;
                                        case 4: // last
                                            // A weekday is the last of its kind when the same
                                            // weekday a week later falls in the next month. In a
                                            // 31-day month the 25th qualifies (25 + 7 = 32), but
                                            // the 24th does not (24 + 7 = 31).
                                            var searchDatePlusWeek = searchDate.AddDays(7);
                                            if (GetWeekDayByIndex(searchFromDayOfWeekIndex) == searchDate.DayOfWeek && searchDatePlusWeek.Month != searchDate.Month)
                                            {
                                                var triggerDate = ValidateTime(year, currentSearchMonth, searchDate.Day, startTime, dateTimeProvider);
                                                if (triggerDate.HasValue)
                                                {
                                                    return triggerDate;
                                                }
                                            }

                                            break;
                                    }
                                }
                            }
                        }

                        // Advanced on every day, selected or not, so the index keeps following the
                        // calendar.
                        searchFromDayOfWeekIndex++;
                    }
                }

                currentMonth++;
            }

            // Reached when no matching future day exists in the thirteen months examined, e.g.
            // when no weekday or ordinal bit is set.
            return null;
        }

        /// <summary>
        /// Finds the earliest selected day of the month, in a selected month, whose start time is
        /// still ahead. The search goes month by month from the current month for up to nine
        /// calendar years.
        /// </summary>
        private static DateTime? CalculateTriggerDateForSpecificDays(int month, bool[] selectedMonths, int year, DateTime today, DateTime startTime, long specificDays, IDateTimeProvider dateTimeProvider)
        {
            var selectedDays = new bool[31];
            DateTime? triggerDate = null;

            for (var i = 0; i < selectedDays.Length; i++)
            {
                // Bit i stands for day i + 1, and only bits 0 to 30 are read.
                if ((specificDays & (1 << i)) != 0)
                {
                    selectedDays[i] = true;
                }
            }

            // Nine years cover the current year plus eight more. That is enough for a selection
            // such as 29 February alone to reach a leap year even across a century year without a
            // leap day, where two leap years are eight years apart.
            for (var t = year; t < year + 9; t++)
            {
                var foundDate = false;
                // Years after the first restart at January.
                var startMonth = t == year ? month : 0;
                for (var i = 0; i < selectedMonths.Length; i++)
                {
                    // Ends the year once December has been checked, since the inner loop only
                    // counts attempts.
                    if (startMonth == selectedMonths.Length)
                    {
                        break;
                    }

                    if (selectedMonths[startMonth])
                    {
                        var day = 0;
                        // Only the current month of the current year starts at today's day.
                        if (t == year && today.Month == startMonth + 1)
                        {
                            // Zero-based index of today; the search in the current month starts
                            // here.
                            day = today.Day - 1;
                        }

                        var index = day;
                        for (var j = 0; j < selectedDays.Length; j++)
                        {
                            // Wraps to day 1 after day 31. In the current month those wrapped days
                            // lie before today and are rejected by ValidateTime. In other months
                            // the index starts at 0, so the loop ends before any wrap.
                            if (index == selectedDays.Length)
                            {
                                index = 0;
                            }

                            if (selectedDays[index])
                            {
                                var selectedDay = index + 1;
                                // Days the month does not have, such as the 31st in April, make
                                // ValidateTime return null, and the search moves on to the next
                                // selected day.
                                triggerDate = ValidateTime(t, startMonth + 1, selectedDay, startTime, dateTimeProvider);
                                if (triggerDate.HasValue)
                                {
                                    foundDate = true;
                                    break;
                                }
                            }

                            index++;
                        }
                    }

                    if (foundDate)
                    {
                        break;
                    }

                    startMonth++;
                }

                if (foundDate)
                {
                    break;
                }
            }

            // Still null when no selected day in the window was both valid and in the future.
            return triggerDate;
        }

        /// <summary>
        /// Builds the date with startTime's hour, minute and second, dropping milliseconds, and
        /// returns it only when it is strictly later than the provider's current time. A moment
        /// equal to now or earlier gives null.
        /// </summary>
        private static DateTime? ValidateTime(int year, int month, int day, DateTime startTime, IDateTimeProvider dateTimeProvider)
        {
            try
            {
                // An impossible date, such as day 31 of a 30-day month, throws here. The catch
                // turns that into null, which every caller treats as "try the next candidate".
                var d = new DateTime(year, month, day, startTime.Hour, startTime.Minute, startTime.Second);
                if (dateTimeProvider.Now < d)
                {
                    return d;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Index 0 is Monday through index 6 Sunday, the same order used by GetWeekDayIndex and
        /// GetWeekDayByIndex; bits above 64 are ignored.
        /// </summary>
        private static bool[] GetDayOfWeekValuesFromBitmaskValue(long bitmask)
        {
            return new[]
            {
                (bitmask & 1) != 0, // monday
                (bitmask & 2) != 0, // tuesday
                (bitmask & 4) != 0, // wednesday
                (bitmask & 8) != 0, // thursday
                (bitmask & 16) != 0, // friday
                (bitmask & 32) != 0, // saturday
                (bitmask & 64) != 0 // sunday
            };
        }

        /// <summary>
        /// Returns -1 only for values outside the DayOfWeek enum.
        /// </summary>
        private static int GetWeekDayIndex(DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    return 0;
                case DayOfWeek.Tuesday:
                    return 1;
                case DayOfWeek.Wednesday:
                    return 2;
                case DayOfWeek.Thursday:
                    return 3;
                case DayOfWeek.Friday:
                    return 4;
                case DayOfWeek.Saturday:
                    return 5;
                case DayOfWeek.Sunday:
                    return 6;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Inverse of GetWeekDayIndex; any index outside 0..6 throws ArgumentException.
        /// </summary>
        private static DayOfWeek GetWeekDayByIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return DayOfWeek.Monday;
                case 1:
                    return DayOfWeek.Tuesday;
                case 2:
                    return DayOfWeek.Wednesday;
                case 3:
                    return DayOfWeek.Thursday;
                case 4:
                    return DayOfWeek.Friday;
                case 5:
                    return DayOfWeek.Saturday;
                case 6:
                    return DayOfWeek.Sunday;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Returns the first selected weekday of the week that begins at weekStartDate, combined
        /// with startTime, skipping days of the current week that are already over. Day offsets are
        /// counted from weekStartDate and bit value 1 means Monday, so weekStartDate has to be a
        /// Monday at midnight for the days to line up.
        /// </summary>
        private static DateTime? GetEarliestWeeklyTriggerTimePerWeek(DateTime weekStartDate, int specificWeekdays, DateTime startTime, IDateTimeProvider dateTimeProvider)
        {
            // Full current time, including the time of day, because the masking below depends on
            // whether today's start time has passed.
            var today = dateTimeProvider.Now;

            // if the week is already over
            if (today > weekStartDate.AddDays(7))
            {
                return null;
            }

            // Masking applies only when now lies inside this week; for a future week every
            // selected day is still possible. The masks are chosen from today's weekday, so they
            // match the bits only when weekStartDate is this week's Monday.
            if (today > weekStartDate && today < weekStartDate.AddDays(7))
            {
                // its this week and this week hasnt happened yet
                var specificTimeHasNot = startTime.TimeOfDay < today.TimeOfDay;
                // The flag is true when today's start time has already passed. Each case clears
                // the bits of the days before today, and today's bit too when its time has passed.
                // Example: on a Wednesday at 10:00 with Monday, Wednesday and Friday selected
                // (21), a 09:00 start uses mask ~7, leaving 16, so Friday is chosen. An 11:00
                // start uses mask ~3, leaving 20, so Wednesday is chosen.
                switch ((today.DayOfWeek))
                {
                    case DayOfWeek.Monday:
                        if (specificTimeHasNot)
                        {
                            specificWeekdays &= ~1;
                        }

                        break;
                    case DayOfWeek.Tuesday:
                        specificWeekdays &= specificTimeHasNot ? ~3 : ~1;
                        break;
                    case DayOfWeek.Wednesday:
                        specificWeekdays &= specificTimeHasNot ? ~7 : ~3;
                        break;
                    case DayOfWeek.Thursday:
                        specificWeekdays &= specificTimeHasNot ? ~15 : ~7;
                        break;
                    case DayOfWeek.Friday:
                        specificWeekdays &= specificTimeHasNot ? ~31 : ~15;
                        break;
                    case DayOfWeek.Saturday:
                        specificWeekdays &= specificTimeHasNot ? ~63 : ~31;
                        break;
                    case DayOfWeek.Sunday:
                        specificWeekdays &= specificTimeHasNot ? ~127 : ~63;
                        break;
                }
            }

            // No selected day is left in this week, so the caller has to try another week.
            if (specificWeekdays == 0)
            {
                return null;
            }

            // calculate trigger time within this week else next week
            DateTime? triggerTime = null;
            // The lowest remaining bit wins, giving the earliest day. Bits above 64 never pick a
            // day, so a mask holding only those bits returns null.
            if ((specificWeekdays & 1) != 0)
            {
                triggerTime = weekStartDate + startTime.TimeOfDay; //monday
            }
            else if ((specificWeekdays & 2) != 0)
            {
                triggerTime = weekStartDate.AddDays(1) + startTime.TimeOfDay; // tuesday
            }
            else if ((specificWeekdays & 4) != 0)
            {
                triggerTime = weekStartDate.AddDays(2) + startTime.TimeOfDay; // wednesday
            }
            else if ((specificWeekdays & 8) != 0)
            {
                triggerTime = weekStartDate.AddDays(3) + startTime.TimeOfDay; // thursday
            }
            else if ((specificWeekdays & 16) != 0)
            {
                triggerTime = weekStartDate.AddDays(4) + startTime.TimeOfDay; // friday
            }
            else if ((specificWeekdays & 32) != 0)
            {
                triggerTime = weekStartDate.AddDays(5) + startTime.TimeOfDay; // saturday
            }
            else if ((specificWeekdays & 64) != 0)
            {
                triggerTime = weekStartDate.AddDays(6) + startTime.TimeOfDay; // sunday
            }

            return triggerTime;
        }

        /// <summary>
        /// Works out which weeks are active from the Monday of the period-start week and the week
        /// period. It asks GetEarliestWeeklyTriggerTimePerWeek for the chosen week and, if that
        /// gives nothing, for the next active week.
        /// </summary>
        private static DateTime? CreateBlockExecutionInformationWeekly(
            DateTime startDate,
            int weekPeriod,
            int specificWeekdays,
            DateTime creationWeek,
            DateTime startTime,
            IDateTimeProvider dateTimeProvider)
        {
            var todayThisWeek = startDate;

            // Steps back 23.5 hours at a time until it reaches a Monday. Each step is shorter than
            // a day, so it cannot jump over Monday, and Date then trims the result to that
            // Monday's midnight.
            while (creationWeek.DayOfWeek != DayOfWeek.Monday)
            {
                creationWeek = creationWeek.Subtract(new TimeSpan(23, 30, 0));
            }

            creationWeek = creationWeek.Date;

            var currentWeek = todayThisWeek;
            while (currentWeek.DayOfWeek != DayOfWeek.Monday)
            {
                currentWeek = currentWeek.Subtract(new TimeSpan(23, 30, 0));
            }

            currentWeek = currentWeek.Date;

            // Both values are Mondays at midnight, so the difference is a whole number of weeks.
            // Rounding and adding 0.25 before truncation gives that count when the start is on or
            // before the current week.
            var weeksSinceStart = (int)(Math.Round((currentWeek - creationWeek).TotalDays / 7.0) + 0.25);
            var residualWeekPeriods = weekPeriod <= 0 ? 0 : weeksSinceStart % weekPeriod;
            // Offset of the chosen week from the current week; weeks where weeksSinceStart %
            // weekPeriod equals weekPeriod − 1 are chosen. With weekPeriod 2, four weeks since
            // start gives residual 0 and offset 1 (next week), while five weeks gives residual 1
            // and offset 0 (this week). With weekPeriod 0 the offset is −1, a week already over,
            // so the fallback looks at offset 0, the current week.
            var weeksToAdd = weekPeriod - residualWeekPeriods - 1;
            var triggerTime = GetEarliestWeeklyTriggerTimePerWeek(currentWeek.AddDays(weeksToAdd * 7), specificWeekdays, startTime, dateTimeProvider);
            // If the chosen week has no remaining selected day, the next active week is tried.
            var triggerTimeNextWeek = triggerTime.HasValue ? triggerTime : GetEarliestWeeklyTriggerTimePerWeek(currentWeek.AddDays((weeksToAdd + Math.Max(weekPeriod, 1)) * 7), specificWeekdays, startTime, dateTimeProvider);

            if (!triggerTimeNextWeek.HasValue)
            {
                triggerTime = null;
                return triggerTime;
            }

            // ValidateTime rebuilds the moment from the found day and startTime and returns it
            // only if it lies after now.
            return ValidateTime(triggerTimeNextWeek.Value.Year, triggerTimeNextWeek.Value.Month, triggerTimeNextWeek.Value.Day, startTime, dateTimeProvider);
        }

        /// <summary>
        /// Counts whole days from periodStart to today and works out how many days remain until the
        /// next day in the dayPeriod cycle. Example: with dayPeriod 3, seven days since start gives
        /// residual 1 and one day to add (tomorrow). Eight days gives zero days to add (today),
        /// unless today's start time has passed, in which case three days are added.
        /// </summary>
        private static DateTime? CreateBlockExecutionInformationDaily(DateTime periodStart, int dayPeriod, DateTime startTime, IDateTimeProvider dateTimeProvider)
        {
            var today = dateTimeProvider.Now.Date;
            // periodStart may carry a time of day, so the day difference is rounded to the nearest
            // whole day before truncation.
            var daysSinceStart = (int)(Math.Round((today - periodStart).TotalDays) + 0.25);
            var residualDayPeriods = dayPeriod <= 0 ? 0 : daysSinceStart % dayPeriod;
            var daysToAdd = dayPeriod - residualDayPeriods - 1;
            var time = startTime;
            // True when the start time is earlier than the current time of day, i.e. today's slot
            // has already passed.
            var timeHasNot = time.TimeOfDay < dateTimeProvider.Now.TimeOfDay;

            // When today is the trigger day and its start time has passed, the trigger moves one
            // period later.
            if (timeHasNot && daysToAdd == 0)
            {
                daysToAdd += dayPeriod;
            }

            // AddDays throws for results outside the DateTime range, and the catch then returns
            // null. With dayPeriod 0 the offset is −1 (yesterday), which ValidateTime rejects as
            // past.
            try
            {
                var triggerTIme = today.AddDays(daysToAdd);
                return ValidateTime(triggerTIme.Year, triggerTIme.Month, triggerTIme.Day, startTime, dateTimeProvider);
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Uses only the date part of specificDate and the time of day of startTime. Once that
        /// moment is no longer after now, the result is null, so a one-off block has no further
        /// trigger.
        /// </summary>
        private static DateTime? CreateBlockExecutionInformationOnce(DateTime specificDate, DateTime startTime, IDateTimeProvider dateTimeProvider)
        {
            return ValidateTime(specificDate.Year, specificDate.Month, specificDate.Day, startTime, dateTimeProvider);
        }
    }
}
