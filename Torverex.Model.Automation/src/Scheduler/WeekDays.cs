using System;

namespace Torverex.Model.Automation.Scheduler
{
    /// <summary>
    /// The days of the week a weekly scheduler event fires on, one bit a day from Monday (bit 0) to Sunday (bit 6).
    /// </summary>
    [Flags]
    public enum WeekDays
    {
        None = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64,
        Weekend = Saturday | Sunday,
        AllWeekdays = Monday | Tuesday | Wednesday | Thursday | Friday | Weekend
    }
}
