using System;
using System.Collections.ObjectModel;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Provides current DateTime or specific DateTimes based on time zones
    /// </summary>
    public interface IDateTimeProvider
    {
        /// <summary>
        /// Gets the current DateTime
        /// </summary>
        DateTime Now { get; }

        /// <summary>
        /// Gets objects that represent all the time zones on the local system
        /// </summary>
        ReadOnlyCollection<TimeZoneInfo> Timezones { get; }

        /// <summary>
        /// Gets the TimeZoneInfo object covered by a TimeZoneInfo property at a specified index
        /// </summary>
        TimeZoneInfo GetTimeZoneInfo(int index);

        /// <summary>
        /// IANA name of each time zone of <see cref="Timezones"/> that has one.
        /// </summary>
        System.Collections.Generic.IReadOnlyDictionary<TimeZoneInfo, string> IanaIds { get; }
    }
}
