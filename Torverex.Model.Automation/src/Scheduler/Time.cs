using System;
using System.Runtime.Serialization;

namespace Torverex.Model.Automation.Scheduler
{
    /// <summary>
    /// A container object for solely storing time information (without date).
    /// </summary>
    [DataContract]
    public class Time : IEquatable<Time>
    {
        /// <summary>
        /// The hours. In 24-hour time.
        /// </summary>
        [DataMember(Order = 0)]
        public int Hour { get; set; }

        /// <summary>
        /// The minutes.
        /// </summary>
        [DataMember(Order = 1)]
        public int Minute { get; set; }

        /// <summary>
        /// The seconds.
        /// </summary>
        [DataMember(Order = 2)]
        public int Second { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Time"/> class.
        /// </summary>
        public Time()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Time"/> class.
        /// </summary>
        /// <param name="hour">The hours.</param>
        /// <param name="minute">The minutes.</param>
        public Time(int hour, int minute)
            : this(hour, minute, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Time"/> class.
        /// </summary>
        /// <param name="dateTime">The <see cref="DateTime"/> value from which the hour, minute and second shall be
        /// taken from.</param>
        public Time(DateTime dateTime)
            : this(dateTime.Hour, dateTime.Minute, dateTime.Second)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Time"/> class.
        /// </summary>
        /// <param name="hour">The hours.</param>
        /// <param name="minute">The minutes.</param>
        /// <param name="second">The seconds.</param>
        public Time(int hour, int minute, int second)
        {
            Hour = hour;
            Minute = minute;
            Second = second;
        }

        /// <inheritdoc/>
        public bool Equals(Time other)
        {
            // A null argument compares the Hour with null, which is false, so Equals(null) returns
            // false without throwing.
            return Hour == other?.Hour
                   && Minute == other.Minute
                   && Second == other.Second;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is Time other && Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Uses the same three fields as Equals; because the fields are settable, an instance
            // changed after being used as a hash key will no longer be found.
            return HashCode.Combine(Hour, Minute, Second);
        }

        /// <summary>
        /// Converts the <see cref="Time"/> object to a <see cref="TimeSpan"/> struct.
        /// </summary>
        /// <returns>The converted object.</returns>
        public TimeSpan ToTimeSpan()
        {
            // The TimeSpan constructor accepts values outside the clock ranges, e.g. Time(25, 0,
            // 0) becomes 1 day 1 hour.
            return new TimeSpan(Hour, Minute, Second);
        }

        /// <summary>
        /// Converts the given <see cref="DateTime"/> into a <see cref="Time"/>.
        /// </summary>
        /// <param name="dateTime">The object that shall be converted.</param>
        /// <returns>The converted time.</returns>
        public static Time FromDateTime(DateTime dateTime)
        {
            return new Time(dateTime);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Each part is padded to two digits, e.g. Time(7, 5, 3) prints as "07:05:03".
            return $"{Hour:D2}:{Minute:D2}:{Second:D2}";
        }
    }
}
