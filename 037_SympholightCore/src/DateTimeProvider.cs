using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Base.Utils;

namespace SympholightCore
{
    /// <summary>
    /// Provides the current local time and the time zones of the system, by index as the
    /// configuration stores them (TimezoneIndex), and the IANA id of each time zone.
    /// </summary>
    public sealed class DateTimeProvider : IDateTimeProvider
    {
        private readonly ReadOnlyCollection<TimeZoneInfo> _timezones = TimeZoneInfo.GetSystemTimeZones();
        private Dictionary<TimeZoneInfo, string> _ianaIds;

        public DateTime Now => DateTime.Now;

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
