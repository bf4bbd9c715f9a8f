using System;
using System.Collections.Generic;
using Torverex.DistributedData;
using Torverex.Model.Automation.Actions;

namespace Torverex.Model.Automation.Scheduler
{
    /// <summary>
    /// An event that a scheduler controls.
    /// </summary>
    public class SchedulerEvent : DistributedObject
    {
        /// <summary>
        /// The distributed list property that stores the identifier list of the begin actions.
        /// </summary>
        protected IDistributedObjectListProperty<string> BeginActionsProperty;

        /// <summary>
        /// The distributed property that stores the begin date time of the scheduler event object.
        /// </summary>
        protected IDistributedObjectProperty<DateTime> BeginDateTimeProperty;

        /// <summary>
        /// The distributed property that stores the day period value.
        /// </summary>
        protected IDistributedObjectProperty<int> DayPeriodProperty;

        /// <summary>
        /// The distributed property that stores the description of the scheduler event object.
        /// </summary>
        protected IDistributedObjectProperty<string> DescriptionProperty;

        /// <summary>
        /// The distributed property that stores the duration of the scheduler event object.
        /// </summary>
        protected IDistributedObjectProperty<Time> DurationProperty;

        /// <summary>
        /// The distributed list property that stores the identifier list of the end actions.
        /// </summary>
        protected IDistributedObjectListProperty<string> EndActionsProperty;

        /// <summary>
        /// The distributed property that stores the end date time of the scheduler event object.
        /// </summary>
        protected IDistributedObjectProperty<DateTime?> EndDateTimeProperty;

        /// <summary>
        /// The distributed property that stores the modified date time of the scheduler event object.
        /// </summary>
        protected IDistributedObjectProperty<DateTime> ModifiedDateTimeProperty;

        /// <summary>
        /// The distributed property that stores the reccuring day value.
        /// </summary>
        protected IDistributedObjectProperty<int> MonthlyReccuringDayProperty;

        /// <summary>
        /// The distributed property that stores the name of the scheduler event object.
        /// </summary>
        protected IDistributedObjectProperty<string> NameProperty;

        /// <summary>
        /// The distributed property that stores the period of the scheduler event object.
        /// </summary>
        protected IDistributedObjectProperty<Period> PeriodProperty;

        /// <summary>
        /// The distributed property that stores the position of the scheduler event object.
        /// </summary>
        protected IDistributedObjectProperty<int> PositionProperty;

        /// <summary>
        /// The distributed property that stores the specific weekdays of the scheduler event object.
        /// </summary>
        protected IDistributedObjectProperty<WeekDays> SpecificWeekdaysProperty;

        /// <summary>
        /// The distributed list property that stores the target function (instance) identifiers.
        /// </summary>
        protected IDistributedObjectListProperty<Guid> TargetInstancesProperty;

        /// <summary>
        /// The distributed property that stores the weekday period of the scheduler event object. Modelled for e.g.
        /// every 2 weeks, the value is 2.
        /// </summary>
        protected IDistributedObjectProperty<int> WeekPeriodProperty;

        /// <summary>
        /// The distributed property that stores the yearly reccuring day value.
        /// </summary>
        protected IDistributedObjectProperty<int> YearlyReccuringDayProperty;

        /// <summary>
        /// The distributed property that stores the yearly reccuring month value.
        /// </summary>
        protected IDistributedObjectProperty<int> YearlyReccuringMonthProperty;

        /// <summary>
        /// The distributed property that stores the internal counter of the scheduler event, which is used to
        /// determine whether the modified date time property can be set.
        /// </summary>
        protected IDistributedObjectProperty<int> InternalCounterProperty;

        /// <summary>
        /// Initializes a new instance of the <see cref="SchedulerEvent"/> class.
        /// </summary>
        /// <param name="owner">Owning repository of type <see cref="DistributedRepository"/>.</param>
        /// <param name="type">Real object type, that is handled by the owner repository.</param>
        /// <param name="identifier">Unique identifier of the object instance.</param>
        /// <param name="actionsRepository">The actions repository, which is used for the begin and end sequences.</param>
        public SchedulerEvent(
            DistributedRepository owner,
            string type,
            string identifier,
            DistributedRepository<MainAction> actionsRepository)
            : base(owner, type, identifier)
        {
            // initialize properties
            NameProperty = RegisterProperty(nameof(Name), string.Empty);
            // Every property is registered with a default, so a freshly created event holds these
            // values until the repository sets and commits its own.
            DescriptionProperty = RegisterProperty(nameof(Description), string.Empty);
            PeriodProperty = RegisterProperty(nameof(Period), Period.Once);
            // The begin time defaults to 1970-01-01; events created by the daily, weekly, monthly
            // or yearly factories keep this default unless a caller sets it.
            BeginDateTimeProperty = RegisterProperty(nameof(BeginDateTime), new DateTime(1970, 1, 1));
            // The end time also defaults to 1970-01-01 rather than null, so a new event is not
            // "never ending" until EndDateTime is set to null explicitly.
            EndDateTimeProperty = RegisterProperty<DateTime?>(nameof(EndDateTime), new DateTime(1970, 1, 1));
            ModifiedDateTimeProperty = RegisterProperty(nameof(ModifiedDateTime), new DateTime(1970, 1, 1));
            TargetInstancesProperty = RegisterListProperty<Guid>(nameof(TargetInstances));
            DayPeriodProperty = RegisterProperty(nameof(DayPeriod), 0);
            WeekPeriodProperty = RegisterProperty(nameof(WeekPeriod), 0);
            SpecificWeekdaysProperty = RegisterProperty(nameof(SpecificWeekdays), WeekDays.None);
            MonthlyReccuringDayProperty = RegisterProperty(nameof(MonthlyReccuringDay), 0);
            YearlyReccuringDayProperty = RegisterProperty(nameof(YearlyReccuringDay), 0);
            YearlyReccuringMonthProperty = RegisterProperty(nameof(YearlyReccuringMonth), 0);
            // Duration starts as null, and the setter below lets null through again, so readers
            // must handle a missing duration.
            DurationProperty = RegisterProperty<Time>(nameof(Duration), null);
            // -1 marks an unplaced event; the repository replaces it with a real slot when it
            // creates the event.
            PositionProperty = RegisterProperty(nameof(Position), -1);
            // The repository increments this counter whenever it renumbers positions.
            InternalCounterProperty = RegisterProperty(nameof(InternalCounter), 0);
            BeginActionsProperty = RegisterListProperty<string>(nameof(BeginActions));
            // Begin and end actions are stored as identifier lists and resolved through the shared
            // actions repository, so deleting an event must also delete those actions there.
            BeginActions = new DistributedObjectListReference<MainAction>(actionsRepository, BeginActionsProperty);
            EndActionsProperty = RegisterListProperty<string>(nameof(EndActions));
            EndActions = new DistributedObjectListReference<MainAction>(actionsRepository, EndActionsProperty);
        }

        /// <summary>
        /// Gets the begin actions.
        /// </summary>
        /// <value>
        /// The begin actions.
        /// </value>
        public DistributedObjectListReference<MainAction> BeginActions { get; }

        /// <summary>
        /// Gets the end actions.
        /// </summary>
        /// <value>
        /// The end actions.
        /// </value>
        public DistributedObjectListReference<MainAction> EndActions { get; }

        /// <summary>
        /// Gets or sets the position of the scheduler event object.
        /// </summary>
        public int Position
        {
            get => PositionProperty.Value; set => PositionProperty.Value = value;
        }

        /// <summary>
        /// Gets or sets the name of the scheduler event object.
        /// </summary>
        public string Name
        {
            get => NameProperty.Value; set => NameProperty.Value = value;
        }

        /// <summary>
        /// Gets or sets the description of the scheduler event object.
        /// </summary>
        public string Description
        {
            get => DescriptionProperty.Value; set => DescriptionProperty.Value = value;
        }

        /// <summary>
        /// Gets or sets the period of the scheduler event object.
        /// </summary>
        public Period Period
        {
            get => PeriodProperty.Value; set => PeriodProperty.Value = value;
        }

        /// <summary>
        /// Gets or sets the begin date time of the scheduler event object.
        /// </summary>
        public DateTime BeginDateTime
        {
            get => BeginDateTimeProperty.Value; set => BeginDateTimeProperty.Value = value;
        }

        /// <summary>
        /// Gets or sets the end date time of the scheduler event object. If this property is <c>null</c> then the
        /// scheduler event never ends.
        /// </summary>
        public DateTime? EndDateTime
        {
            get => EndDateTimeProperty.Value; set => EndDateTimeProperty.Value = value;
        }

        /// <summary>
        /// Gets or sets the modified date time of the scheduler event object.
        /// </summary>
        public DateTime ModifiedDateTime
        {
            get => ModifiedDateTimeProperty.Value; set => ModifiedDateTimeProperty.Value = value;
        }

        /// <summary>
        /// Gets or sets the amount of days to wait.
        /// </summary>
        /// <value>
        /// The amount of days to wait.
        ///  Maximal 7 days. 0 is the start day of the scheduler event (daily).
        /// </value>
        public int DayPeriod
        {
            get => DayPeriodProperty.Value; set => DayPeriodProperty.Value = value;
        }

        /// <summary>
        /// Gets or sets the amount of weeks after which the function shall be executed.
        /// </summary>
        public int WeekPeriod
        {
            get => WeekPeriodProperty.Value; set => WeekPeriodProperty.Value = value;
        }

        /// <summary>
        /// Gets or sets the specific weekdays on which the function shall be executed.
        /// </summary>
        /// <remarks>
        /// If this property value is <see cref="Scheduler.WeekDays.None"/>, then the function shall be executed on any
        /// weekday.
        /// </remarks>
        public WeekDays SpecificWeekdays
        {
            get => SpecificWeekdaysProperty.Value; set => SpecificWeekdaysProperty.Value = value;
        }

        /// <summary>
        /// Gets or sets the day on which the function shall be executed each month.
        /// </summary>
        public int MonthlyReccuringDay
        {
            get => MonthlyReccuringDayProperty.Value; set => MonthlyReccuringDayProperty.Value = value;
        }

        /// <summary>
        /// Gets or sets the day on which the function shall be executed each year.
        /// </summary>
        public int YearlyReccuringDay
        {
            get => YearlyReccuringDayProperty.Value; set => YearlyReccuringDayProperty.Value = value;
        }

        /// <summary>
        /// Gets or sets the month on which the function shall be executed each year.
        /// </summary>
        public int YearlyReccuringMonth
        {
            get => YearlyReccuringMonthProperty.Value; set => YearlyReccuringMonthProperty.Value = value;
        }

        /// <summary>
        /// Gets or sets the duration for which the function is active.
        /// </summary>
        public Time Duration
        {
            // The getter returns the stored object as is; Time is a mutable class, so changing its
            // fields afterwards bypasses the range checks below.
            get => DurationProperty.Value;
            set
            {
                // Null is accepted and stored, meaning no duration.
                if (value != null)
                {
                    // Each part must stay in 0..23, 0..59 and 0..59, so a duration is at most
                    // 23:59:59; a whole day or more cannot be expressed.
                    if (value.Hour < 0 || value.Hour > 23)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value.Hour));
                    }

                    if (value.Minute < 0 || value.Minute > 59)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value.Minute));
                    }

                    if (value.Second < 0 || value.Second > 59)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value.Second));
                    }
                }

                // Stored only after all three checks pass; a failing check leaves the previous
                // value untouched.
                DurationProperty.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the internal counter value. This is used by the repository to determine whether the modified
        /// date time value may be set.
        /// </summary>
        public int InternalCounter
        {
            get => InternalCounterProperty.Value; set => InternalCounterProperty.Value = value;
        }

        /// <summary>
        /// Gets the target instance identifier list.
        /// </summary>
        public IReadOnlyCollection<Guid> TargetInstances => TargetInstancesProperty.Value;

        /// <summary>
        /// Handles the fired event.
        /// </summary>
        public virtual void HandleEventFired()
        {
        }

        /// <summary>
        /// Handles the ended event.
        /// </summary>
        public virtual void HandleEventEnded()
        {
        }
    }
}
