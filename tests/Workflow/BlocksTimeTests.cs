using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using Torverex.Base.Utils;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// Time windows and timer periods of the Misc group, on a clock that stands still.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksTimeTests
    {
        private sealed class FixedClock : IDateTimeProvider
        {
            public FixedClock(DateTime now)
            {
                Now = now;
            }

            public DateTime Now { get; }

            public ReadOnlyCollection<TimeZoneInfo> Timezones => TimeZoneInfo.GetSystemTimeZones();

            public TimeZoneInfo GetTimeZoneInfo(int index) => Timezones[index];

            public IReadOnlyDictionary<TimeZoneInfo, string> IanaIds => new Dictionary<TimeZoneInfo, string>();
        }

        [Fact]
        public void TimeConditionHoldsInAnOvernightWindowAfterMidnight()
        {
            var clock = new FixedClock(new DateTime(2026, 3, 10, 3, 0, 0));
            using var host = new WorkflowTestHost((new TimeConditionDesignTimeBlockFactory(clock), new TimeConditionRuntimeBlockFactory(clock)));
            var condition = host.Create(TimeConditionBlock.Type);
            condition.GetProperty(TimeConfigurableBlock.PropertyPeriod).Value = Period.Daily;
            condition.GetProperty(TimeConfigurableBlock.PropertyStartTime).Value = DateTime.Today.AddHours(22);
            condition.GetProperty(TimeConfigurableBlock.PropertyEndTime).Value = DateTime.Today.AddHours(6);

            // 22:00 to 06:00, checked at 03:00: the window began the evening before.
            ((IDesignTimeEventInPort)condition.GetPort(TimeConditionBlock.Trigger)).OnInputEventExecutionRequested();
            WaitFor(() => Equals(host.RuntimeValue(condition, TimeConditionBlock.Result.Identifier), true));
            Assert.Equal(true, host.RuntimeValue(condition, TimeConditionBlock.Result.Identifier));
        }

        [Fact]
        public void TimerNextTriggerKeepsToItsPeriod()
        {
            var eight = new DateTime(2026, 1, 1, 8, 0, 0);

            // Every second day from 1 March (2, 4, … 10, 12), today's 08:00 has passed.
            var daily = TimeConfigurableBlockCalculator.UpdateBlockInformation(Period.Daily, new DateTime(2026, 3, 1), 2, 0, 0, eight,
                DateTime.MinValue, 0, false, 0, 0, 0, new FixedClock(new DateTime(2026, 3, 10, 12, 0, 0)));
            Assert.Equal(new DateTime(2026, 3, 12, 8, 0, 0), daily);

            // Mondays of every second week from 2 March (9, 23 March), on Wednesday 11 March.
            var weekly = TimeConfigurableBlockCalculator.UpdateBlockInformation(Period.Weekly, new DateTime(2026, 3, 2), 0, 2, 1, eight,
                DateTime.MinValue, 0, false, 0, 0, 0, new FixedClock(new DateTime(2026, 3, 11, 12, 0, 0)));
            Assert.Equal(new DateTime(2026, 3, 23, 8, 0, 0), weekly);

            // The 5th and 15th of March, on 15 March after 08:00: next year's 5th comes first.
            var monthly = TimeConfigurableBlockCalculator.UpdateBlockInformation(Period.Monthly, DateTime.MinValue, 0, 0, 0, eight,
                DateTime.MinValue, 1 << 2, true, (1 << 4) | (1 << 14), 0, 0, new FixedClock(new DateTime(2026, 3, 15, 12, 0, 0)));
            Assert.Equal(new DateTime(2027, 3, 5, 8, 0, 0), monthly);
        }
    }
}
