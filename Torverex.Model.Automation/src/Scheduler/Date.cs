using System;

namespace Torverex.Model.Automation.Scheduler
{
    /// <summary>
    /// A container object for solely storing date information (without time).
    /// </summary>
    public readonly struct Date : IEquatable<Date>
    {
        /// <summary>
        /// The year.
        /// </summary>
        public int Year { get; }

        /// <summary>
        /// The month.
        /// </summary>
        public int Month { get; }

        /// <summary>
        /// The day.
        /// </summary>
        public int Day { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Date"/> struct.
        /// </summary>
        /// <param name="year">The year.</param>
        /// <param name="month">The month.</param>
        /// <param name="day">The day.</param>
        public Date(int year, int month, int day)
        {
            // No range check is made, so a value such as month 13 or day 0 is stored as given and
            // only fails later when it is turned into a DateTime.
            Year = year;
            Month = month;
            Day = day;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Date"/> struct.
        /// </summary>
        /// <param name="dateTime">The date object.</param>
        public Date(DateTime dateTime)
            : this(dateTime.Year, dateTime.Month, dateTime.Day)
        {
        }

        /// <inheritdoc/>
        public bool Equals(Date other)
        {
            // Equality compares the three fields only, so two dates built from DateTime values
            // with different times or kinds are equal.
            return Year == other.Year
                   && Month == other.Month
                   && Day == other.Day;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Date other && Equals(other);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Uses the same three fields as Equals, so equal dates always hash alike and can serve
            // as dictionary keys.
            return HashCode.Combine(Year, Month, Day);
        }

        /// <summary>
        /// Converts the given <see cref="DateTime"/> into a <see cref="Date"/>.
        /// </summary>
        /// <param name="dateTime">The object that shall be converted.</param>
        /// <returns>The converted date.</returns>
        public static Date FromDateTime(DateTime dateTime)
        {
            // The time part and kind of the DateTime are dropped.
            return new Date(dateTime);
        }
    }
}
