using System;
using System.Linq;
using SympholightCore;
using SympholightCore.AppConfiguration;
using Xunit;

namespace Torverex.Tests.Core
{
    public class DateTimeProviderTests
    {
        [Fact]
        public void Hardware_Without_Local_Clock_Uses_The_Configured_Time_Zone()
        {
            var probe = new DateTimeProvider();
            int index = probe.Timezones.ToList().FindIndex(z => Math.Abs((z.GetUtcOffset(DateTime.UtcNow) - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow)).TotalHours) >= 3);
            Assert.True(index >= 0);

            var configuration = new SympholightConfiguration { TimezoneIndex = index };
            TimeZoneInfo zone = probe.GetTimeZoneInfo(index);

            DateTime configured = new DateTimeProvider(configuration, true).Now;
            DateTime expected = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, zone);
            Assert.True(Math.Abs((configured - expected).TotalSeconds) < 5);
            Assert.True(Math.Abs((configured - DateTime.Now).TotalHours) >= 2.9);

            DateTime system = new DateTimeProvider(configuration, false).Now;
            Assert.True(Math.Abs((system - DateTime.Now).TotalSeconds) < 5);
        }
    }
}
