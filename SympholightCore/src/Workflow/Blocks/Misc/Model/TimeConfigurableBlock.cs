/*
 * Declares the shared time settings as property descriptors, which TimeConditionBlock lists among
 * its properties, plus a helper that makes time-of-day defaults. The static constructor creates
 * all 13 descriptors with key, label, default and full access. It then attaches a
 * property-grid-visible attribute set to false to each one. Because the defaults are computed
 * there, the date defaults hold the day on which the class is first touched, not the day a block
 * is created.
 */
using System;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	public static class TimeConfigurableBlock
	{
		public static readonly EnumBlockPropertyDescriptor<Period> PropertyPeriod;
		public static readonly DateTimeBlockPropertyDescriptor PropertySpecificDate;
		public static readonly Int64BlockPropertyDescriptor PropertyDayPeriod;
		public static readonly DateTimeBlockPropertyDescriptor PropertyDayPeriodStart;
		public static readonly Int64BlockPropertyDescriptor PropertyWeekPeriod;
		public static readonly Int64BlockPropertyDescriptor PropertySpecificWeekdays;
		public static readonly Int64BlockPropertyDescriptor PropertySpecificMonths;
		public static readonly BoolBlockPropertyDescriptor PropertyMonthlyUsesSpecificDays;
		public static readonly Int64BlockPropertyDescriptor PropertyMonthOrdinal;
		public static readonly Int64BlockPropertyDescriptor PropertySpecificDays;
		public static readonly Int64BlockPropertyDescriptor PropertyMonthSpecificWeekdays;
		public static readonly DayTimeBlockPropertyDescriptor PropertyStartTime;
		public static readonly DayTimeBlockPropertyDescriptor PropertyEndTime;

		static TimeConfigurableBlock()
		{
			PropertyPeriod = new EnumBlockPropertyDescriptor<Period>("Period", "Period", Period.Once, WorkflowPropertyAccess.FullAccess, "Description");

			// DateTime.Today is read only once, when the type initializes. Every block then shares
			// that date as its default, even if the program keeps running past midnight.
			PropertySpecificDate = new DateTimeBlockPropertyDescriptor("SpecificDate", "Specific Date", DateTime.Today,
				WorkflowPropertyAccess.FullAccess, "Description");

			// The numeric settings all default to 0. TimeConditionDesignTimeBlock casts DayPeriod,
			// WeekPeriod, SpecificWeekdays and SpecificMonths to int before using them.
			PropertyDayPeriod = new Int64BlockPropertyDescriptor("DayPeriod", "Repeat every n days", 0, WorkflowPropertyAccess.FullAccess, "Description");

			PropertyDayPeriodStart = new DateTimeBlockPropertyDescriptor("DayPeriodStart", "Start day period at", DateTime.Today,
				WorkflowPropertyAccess.FullAccess, "Description");

			PropertyWeekPeriod = new Int64BlockPropertyDescriptor("WeekPeriod", "Repeat every n weeks", 0, WorkflowPropertyAccess.FullAccess, "Description");

			PropertySpecificWeekdays = new Int64BlockPropertyDescriptor("SpecificWeekdays", "Only at these weekdays", 0,
				WorkflowPropertyAccess.FullAccess, "Description");

			PropertySpecificMonths = new Int64BlockPropertyDescriptor("SpecificMonths", "Only at these months", 0,
				WorkflowPropertyAccess.FullAccess, "Description");

			PropertyMonthlyUsesSpecificDays = new BoolBlockPropertyDescriptor("MonthlyUsesSpecificDays", "Monthly uses specific days", false,
				WorkflowPropertyAccess.FullAccess, "Description");

			PropertyMonthOrdinal = new Int64BlockPropertyDescriptor("MonthOrdinal", "Every x day in month", 0,
				WorkflowPropertyAccess.FullAccess, "Description");

			PropertySpecificDays = new Int64BlockPropertyDescriptor("SpecificDays", "Only at these days in the month", 0,
				WorkflowPropertyAccess.FullAccess, "Description");

			PropertyMonthSpecificWeekdays = new Int64BlockPropertyDescriptor("MonthSpecificWeekdays", "Only at these weekdays in the months", 0,
				WorkflowPropertyAccess.FullAccess, "Description");

			// The default comes from DateLessTime.GetCurrentTime, which yields 0001-01-01 00:00.
			PropertyStartTime = new DayTimeBlockPropertyDescriptor("StartTime", "Start time", DateLessTime.GetCurrentTime(),
				WorkflowPropertyAccess.FullAccess, "Description");

			// The default is one day minus one millisecond after the start default: 0001-01-01
			// 00:00 plus 1 day minus 1 ms gives 0001-01-01 23:59:59.999, the last instant of that
			// day.
			PropertyEndTime = new DayTimeBlockPropertyDescriptor("EndTime", "Latest start date", DateLessTime.GetCurrentTime().Add(new TimeSpan(1, 0, 0, 0)).Subtract(new TimeSpan(0, 0, 0, 0, 1)),
				WorkflowPropertyAccess.FullAccess, "Description");

			// Attributes are added after all descriptors exist. Each descriptor gets its own
			// attribute instance rather than a shared one.
			PropertyPeriod.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			PropertySpecificDate.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			PropertyDayPeriod.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			PropertyDayPeriodStart.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			PropertyWeekPeriod.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			PropertySpecificWeekdays.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			PropertySpecificMonths.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			PropertyMonthlyUsesSpecificDays.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			PropertyMonthOrdinal.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			PropertySpecificDays.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			PropertyMonthSpecificWeekdays.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			PropertyStartTime.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			PropertyEndTime.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
		}
	}

	/// <summary>
	/// Builds times pinned to January 1 of year 1, so that only the hour and minute carry meaning.
	/// </summary>
	internal static class DateLessTime
	{
		public static DateTime GetCurrentTime()
		{
			// DateTime.Today has a midnight time part, so the Hour and Minute read from it are
			// both 0. The method therefore returns 0001-01-01 00:00:00 whatever the clock shows.
			var currentDateTime = DateTime.Today;
			// Seconds and smaller parts are set to zero. Year 1 is also the year that
			// TimeConditionDesignTimeBlock shows as "Not Set" when it appears in a calculated
			// time.
			return new DateTime(1, 1, 1, currentDateTime.Hour, currentDateTime.Minute, 0);
		}

	}
}
