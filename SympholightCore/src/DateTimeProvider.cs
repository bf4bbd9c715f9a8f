using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;

namespace SympholightCore
{
    /// <summary>
    /// Provides the current local time and the time zones of the system, by index as the
    /// configuration stores them (TimezoneIndex), and the IANA id of each time zone. On hardware
    /// whose system clock keeps no local time (X10301, X10302) the local time is the UTC time in
    /// the time zone the configuration names.
    /// </summary>
    public sealed class DateTimeProvider : IDateTimeProvider
    {
        private readonly ReadOnlyCollection<TimeZoneInfo> _timezones = TimeZoneInfo.GetSystemTimeZones();
        private readonly ISympholightConfigurationInternal _configuration;
        private readonly bool _useConfiguredTimezone;
        private Dictionary<TimeZoneInfo, string> _ianaIds;

        public DateTimeProvider()
        {
        }

        public DateTimeProvider(ISympholightConfigurationInternal configuration, bool useConfiguredTimezone)
        {
            _configuration = configuration;
            _useConfiguredTimezone = useConfiguredTimezone;
        }

        public DateTime Now
        {
            get
            {
                if (_useConfiguredTimezone && _configuration != null && _configuration.TimezoneIndex >= 0 && _configuration.TimezoneIndex < _timezones.Count)
                {
                    return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, _timezones[_configuration.TimezoneIndex]);
                }
                return DateTime.Now;
            }
        }

        public ReadOnlyCollection<TimeZoneInfo> Timezones => _timezones;

        /// <summary>
        /// IANA id (the name under /usr/share/zoneinfo) of each system time zone; zones without one
        /// are left out.
        /// </summary>
        public IReadOnlyDictionary<TimeZoneInfo, string> IanaIds
        {
            get
            {
                if (_ianaIds == null)
                {
                    var ianaIds = new Dictionary<TimeZoneInfo, string>();
                    foreach (TimeZoneInfo timezone in _timezones)
                    {
                        string ianaId;
                        if (timezone.HasIanaId)
                        {
                            ianaIds[timezone] = timezone.Id;
                        }
                        else if (TimeZoneInfo.TryConvertWindowsIdToIanaId(timezone.Id, out ianaId))
                        {
                            ianaIds[timezone] = ianaId;
                        }
                    }
                    _ianaIds = ianaIds;
                }
                return _ianaIds;
            }
        }

        public TimeZoneInfo GetTimeZoneInfo(int index)
        {
            return _timezones[index];
        }
    }
}
