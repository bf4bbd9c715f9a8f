/*
 * Declares a block type with an Enable port, an event input, a boolean output, an Invert flag and
 * the shared time settings, plus the design-time block and factory that place it in the editor.
 * The static class builds every descriptor once and combines them into Type. The factory hands its
 * date-time provider to each block it creates. Once a block's properties are loaded, it passes the
 * stored time settings and that provider to TimeConfigurableBlockCalculator and turns the returned
 * time into its display name.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;
using Torverex.Base.Utils;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	public static class TimeConditionBlock
	{
		/// <summary>
		/// Assigned last in the static constructor, because it needs the finished port and property
		/// arrays.
		/// </summary>
		public static readonly IBlockType Type;

		public static readonly EventInPortDescriptor Trigger;
		public static readonly BoolPortDescriptor Result;

		public static readonly BoolBlockPropertyDescriptor PropertyInvert;

		/// <summary>
		/// The own descriptors are created before the arrays that list them. Reading
		/// TimeConfigurableBlock's fields below runs that class's static constructor first, so none
		/// of those entries is null.
		/// </summary>
		static TimeConditionBlock()
		{

			Trigger = new EventInPortDescriptor("Trigger", "Trigger");

			Result = new BoolPortDescriptor("Result", "Result", PortDirection.Out, AllowedPortModes.Active);

			PropertyInvert = new BoolBlockPropertyDescriptor("Invert", "Invert", false, WorkflowPropertyAccess.DesignTimeRuntimeReadable, 
				"Inverts the output if set to true");

			IPortDescriptor[] ports = 
			{
				DeactivatableBlock.Enable,
				Trigger,
				Result
			};

			// Invert plus all 13 shared time settings, 14 entries in total, in the order given
			// here.
			BlockPropertyDescriptor[] properties = 
			{
				PropertyInvert,
				TimeConfigurableBlock.PropertyPeriod,
				TimeConfigurableBlock.PropertySpecificDate,
				TimeConfigurableBlock.PropertyDayPeriod,
				TimeConfigurableBlock.PropertyDayPeriodStart,
				TimeConfigurableBlock.PropertyWeekPeriod,
				TimeConfigurableBlock.PropertySpecificWeekdays,
				TimeConfigurableBlock.PropertySpecificMonths,
				TimeConfigurableBlock.PropertyMonthlyUsesSpecificDays,
				TimeConfigurableBlock.PropertyMonthOrdinal,
				TimeConfigurableBlock.PropertySpecificDays,
				TimeConfigurableBlock.PropertyMonthSpecificWeekdays,
				TimeConfigurableBlock.PropertyStartTime,
				TimeConfigurableBlock.PropertyEndTime
			};

			Type = new BlockType("TimeConditionBlock", "Time Condition", false, ports, properties, null);
		}
	}

	public sealed class TimeConditionDesignTimeBlock : DesignTimeBlock
	{
		/// <summary>
		/// The provider instance given to the factory. It is only forwarded to the calculator and
		/// not read here directly.
		/// </summary>
		private readonly IDateTimeProvider _dateTimeProvider;

		public TimeConditionDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, 
			Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, IDateTimeProvider dateTimeProvider)
			: base(owner, TimeConditionBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
		{
			_dateTimeProvider = dateTimeProvider;
		}

		/// <summary>
		/// Rebuilds TargetDisplayName from the current property values. Only 12 of the 13 time
		/// settings reach the calculator: EndTime and Invert are not passed, so changing them
		/// leaves the text as it is. Several Int64 values are cast to int before the call, while
		/// the month-related ones stay Int64.
		/// </summary>
		public void UpdateBlockInformation()
		{

            var displayTime = TimeConfigurableBlockCalculator.UpdateBlockInformation(
                GetPropertyValue<Period, Period>(TimeConfigurableBlock.PropertyPeriod),
                GetPropertyValue<DateTime, DateTime>(TimeConfigurableBlock.PropertyDayPeriodStart),

                (int)GetPropertyValue<Int64, Int64>(TimeConfigurableBlock.PropertyDayPeriod),
                (int)GetPropertyValue<Int64, Int64>(TimeConfigurableBlock.PropertyWeekPeriod),
                (int)GetPropertyValue<Int64, Int64>(TimeConfigurableBlock.PropertySpecificWeekdays),

                GetPropertyValue<DateTime, DateTime>(TimeConfigurableBlock.PropertyStartTime),

                GetPropertyValue<DateTime, DateTime>(TimeConfigurableBlock.PropertySpecificDate),

                (int)GetPropertyValue<Int64, Int64>(TimeConfigurableBlock.PropertySpecificMonths),
                GetPropertyValue<bool, bool>(TimeConfigurableBlock.PropertyMonthlyUsesSpecificDays),
                GetPropertyValue<Int64, Int64>(TimeConfigurableBlock.PropertySpecificDays),
                GetPropertyValue<Int64, Int64>(TimeConfigurableBlock.PropertyMonthOrdinal),
                GetPropertyValue<Int64, Int64>(TimeConfigurableBlock.PropertyMonthSpecificWeekdays),

                _dateTimeProvider);

			// Three outcomes: a null result clears the name, a result in year 1 shows "Not Set",
			// and any later time shows its short date and time.
			if (displayTime != null)
			{
				// Year 1 is the year of DateTime.MinValue and of the DateLessTime defaults. For
				// example, 0001-01-01 00:00 gives "Not Set", while any date from year 2 on is
				// displayed.
				if (displayTime.Value.Year > 1)
				{
					// Uses the current culture's short date and short time formats, joined by one
					// space.
					TargetDisplayName = "Condition true at " + displayTime.Value.ToShortDateString() + " " + displayTime.Value.ToShortTimeString();
				}
				else
				{
					TargetDisplayName = "Not Set";
				}
			}
			else
			{
				TargetDisplayName = "";
			}
		}

		/// <summary>
		/// Runs after the base handler, so the display text is rebuilt only once the base handling
		/// of the persisted properties has finished.
		/// </summary>
		protected override void OnPropertiesLoaded(IList<IPersistentWorkflowProperty> persistentProperties)
		{
			base.OnPropertiesLoaded(persistentProperties);

			UpdateBlockInformation();
		}
	}

	/// <summary>
	/// Holds one provider and passes that same instance to every block it creates, so all of its
	/// blocks read time from one source.
	/// </summary>
	internal sealed class TimeConditionDesignTimeBlockFactory : DesignTimeBlockFactory
	{
		private readonly IDateTimeProvider _dateTimeProvider;
		private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Condition", "Time Condition", 50, 2,string.Empty,
			"Use this block if you want to limit the execution of other triggers to a specific time range, e.g. only allow to switch on the lights if it is after 7am.");

		public TimeConditionDesignTimeBlockFactory(IDateTimeProvider dateTimeProvider)
			: base(TimeConditionBlock.Type, _hierarchyElement)
		{
			_dateTimeProvider = dateTimeProvider;
		}

		public override bool CreatesInstanceBasedBlocks
		{
			get { return false; }
		}

		internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, 
			double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
		{
			// Position, ids and schedule data go through unchanged, and the stored provider is
			// appended.
			return new TimeConditionDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, _dateTimeProvider);
		}
	}

}
