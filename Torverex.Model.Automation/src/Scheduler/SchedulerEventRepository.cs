using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.DistributedData;
using Torverex.Model.Automation.Actions;

namespace Torverex.Model.Automation.Scheduler
{
    /// <summary>
    /// The scheduler event repository.
    /// </summary>
    /// <typeparam name="TSchedulerEventType">The object type which the scheduler event repository handles.</typeparam>
    public abstract class SchedulerEventRepository<TSchedulerEventType> : DistributedRepository<TSchedulerEventType>
        where TSchedulerEventType : SchedulerEvent
    {
        /// <summary>
        /// The object type of the scheduler event repository instances.
        /// </summary>
        protected const string ObjectType = "SchedulerEvent";

        /// <summary>
        /// The current version of the scheduler event repository (-instances).
        /// </summary>
        public new const int CurrentVersion = 1;

        /// <summary>
        /// Resolved once in the constructor and shared by every event of this repository for their
        /// begin and end action lists.
        /// </summary>
        private readonly ActionsRepository<MainAction> _actionsRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="SchedulerEventRepository{TSchedulerEventType}"/> class.
        /// </summary>
        /// <param name="instanceRepositoryPool">The pool that stores all instance repositories.</param>
        /// <param name="functionRepositories">
        /// All function repositories of the system. This is required to look up the function repository for the
        /// correct objects.
        /// </param>
        protected SchedulerEventRepository(
            InstanceRepositoryPool instanceRepositoryPool,
            IEnumerable<FunctionRepository> functionRepositories)
            : base(instanceRepositoryPool, "SchedulerEvents", functionRepositories, false, CurrentVersion)
        {
            // Taken from the pool at construction, so the actions repository must already be
            // registered in the pool before this repository is built.
            _actionsRepository = instanceRepositoryPool.GetRepository<ActionsRepository<MainAction>>(null);
        }

        /// <summary>
        /// Deletes the given scheduler event object.
        /// </summary>
        /// <param name="schedulerEvent">The scheduler event object that should be deleted.</param>
        /// <returns>
        /// <c>true</c> if successfully deleted, otherwise <c>false</c>. Could fail, if the optional object has been
        /// changed by a foreign application in the meantime.
        /// </returns>
        public virtual bool DeleteEvent(SchedulerEvent schedulerEvent)
        {
            // A null event returns false and deletes nothing.
            if (schedulerEvent != null)
            {
                // Remove begin actions
                foreach (var actions in schedulerEvent.BeginActions.Values)
                {
                    // Actions go first so that no action objects remain without an owning event
                    // once the event is gone.
                    _actionsRepository.DeleteAction(actions);
                }

                // Remove end actions
                foreach (var actions in schedulerEvent.EndActions.Values)
                {
                    _actionsRepository.DeleteAction(actions);
                }

                // Remove parent object
                DeleteObject(schedulerEvent.Identifier);

                // Shift all the positions
                RefreshPosition();

                // Returns true whenever the event is non-null; the result of each delete call is
                // not checked.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the event for the specified identifier.
        /// </summary>
        /// <param name="identifier">The identifier of the event.</param>
        /// <returns>The event or <c>null</c> when not found.</returns>
        public virtual SchedulerEvent GetEvent(Guid identifier)
        {
            // Matches by the string form of the Guid, so identifiers must be stored in the same
            // default Guid format.
            return Objects.FirstOrDefault(schedulerEvent =>
                schedulerEvent.Identifier == identifier.ToString());
        }

        /// <summary>
        /// Creates a scheduler event, which fires only once on a specific date at a specific time.
        /// </summary>
        /// <param name="name">The name of the scheduler event.</param>
        /// <param name="description">The description of the scheduler event.</param>
        /// <param name="date">The date of the scheduler event.</param>
        /// <param name="time">The time of the event.</param>
        /// <param name="position">The desired position in the scheduler event list. Lower position are first.</param>
        /// <returns>
        ///  The created scheduler event. <c>null</c> if the scheduler event could not be created (e.g. some internal
        /// failure).
        /// </returns>
        public virtual SchedulerEvent CreateEventOnce(string name, string description, Date date, Time time,
            int position = -1)
        {
            // CreateEventInstance may return null when the created object is not a SchedulerEvent;
            // every factory passes that null on.
            var schedulerEvent = CreateEventInstance(name, description, Period.Once, position);

            if (schedulerEvent != null)
            {
                // The date and time are combined as UTC, e.g. Date(2024,3,5) with Time(7,30) gives
                // 2024-03-05 07:30:00 UTC; invalid parts make the DateTime constructor throw.
                schedulerEvent.BeginDateTime = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second, DateTimeKind.Utc);
                // Name, description, period and position set by CreateEventInstance are committed
                // together with the begin time in this single commit.
                schedulerEvent.Commit();

                return schedulerEvent;
            }

            return null;
        }

        /// <summary>
        /// Creates a scheduler event, which fires daily.
        /// </summary>
        /// <param name="name">The name of the scheduler event.</param>
        /// <param name="description">The description of the scheduler event.</param>
        /// <param name="dayPeriod">The amount of days to wait, maximal 7.</param>
        /// <param name="position">The desired position in the scheduler event list. Lower position are first.</param>
        /// <returns>
        ///  The created scheduler event. <c>null</c> if the scheduler event could not be created (e.g. some internal
        /// failure).
        /// </returns>
        public virtual SchedulerEvent CreateEventDaily(string name, string description, int dayPeriod, int position = -1)
        {
            var schedulerEvent = CreateEventInstance(name, description, Period.Daily, position);

            if (schedulerEvent != null)
            {
                schedulerEvent.DayPeriod = dayPeriod;
                schedulerEvent.Commit();
            }

            return schedulerEvent;
        }

        /// <summary>
        /// Creates a scheduler event, which fires weekly.
        /// </summary>
        /// <param name="name">The name of the scheduler event.</param>
        /// <param name="description">The description of the scheduler event.</param>
        /// <param name="weekPeriod">The amount of weeks after which the scheduler event shall be executed.</param>
        /// <param name="weekDays">The weekdays on which the scheduler event shall be executed.</param>
        /// <param name="position">The desired position in the scheduler event list. Lower position are first.</param>
        /// <returns>
        ///  The created scheduler event. <c>null</c> if the scheduler event could not be created (e.g. some internal
        /// failure).
        /// </returns>
        public virtual SchedulerEvent CreateEventWeekly(string name, string description, int weekPeriod,
            WeekDays weekDays, int position = -1)
        {
            var schedulerEvent = CreateEventInstance(name, description, Period.Weekly, position);

            if (schedulerEvent != null)
            {
                schedulerEvent.WeekPeriod = weekPeriod;
                schedulerEvent.SpecificWeekdays = weekDays;
                schedulerEvent.Commit();
            }

            return schedulerEvent;
        }

        /// <summary>
        /// Creates a scheduler event, which fires monthly.
        /// </summary>
        /// <param name="name">The name of the scheduler event.</param>
        /// <param name="description">The description of the scheduler event.</param>
        /// <param name="monthlyReccuringDay">The day on which the scheduler event shall be executed.</param>
        /// <param name="position">The desired position in the scheduler event list. Lower position are first.</param>
        /// <returns>
        ///  The created scheduler event. <c>null</c> if the scheduler event could not be created (e.g. some internal
        /// failure).
        /// </returns>
        public virtual SchedulerEvent CreateEventMonthly(string name, string description, int monthlyReccuringDay,
            int position = -1)
        {
            var schedulerEvent = CreateEventInstance(name, description, Period.Monthly, position);

            if (schedulerEvent != null)
            {
                schedulerEvent.MonthlyReccuringDay = monthlyReccuringDay;
                schedulerEvent.Commit();
            }

            return schedulerEvent;
        }

        /// <summary>
        /// Creates a scheduler event, which fires yearly.
        /// </summary>
        /// <param name="name">The name of the scheduler event.</param>
        /// <param name="description">The description of the scheduler event.</param>
        /// <param name="yearlyReccuringDay">The day on which the scheduler event shall be executed.</param>
        /// <param name="yearlyReccuringMonth">The month on which the scheduler event shall be executed.</param>
        /// <param name="position">The desired position in the scheduler event list. Lower position are first.</param>
        /// <returns>
        ///  The created scheduler event. <c>null</c> if the scheduler event could not be created (e.g. some internal
        /// failure).
        /// </returns>
        public virtual SchedulerEvent CreateEventYearly(string name, string description, int yearlyReccuringDay,
            int yearlyReccuringMonth, int position = -1)
        {
            var schedulerEvent = CreateEventInstance(name, description, Period.Yearly, position);

            if (schedulerEvent != null)
            {
                schedulerEvent.YearlyReccuringDay = yearlyReccuringDay;
                schedulerEvent.YearlyReccuringMonth = yearlyReccuringMonth;
                schedulerEvent.Commit();
            }

            return schedulerEvent;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void ClearEvents()
        {
            Clear();
        }

        /// <summary>
        /// Gets the event list ordered by position.
        /// </summary>
        /// <returns>The ordered event list.</returns>
        public IOrderedEnumerable<TSchedulerEventType> GetEvents()
        {
            // OrderBy is stable, so events with the same position keep their order in the
            // underlying collection.
            return Objects.OrderBy(schedulerEvent => schedulerEvent.Position);
        }

        /// <summary>
        /// Creates a scheduler event instance with default values.
        /// </summary>
        /// <param name="name">The name of the scheduler event.</param>
        /// <param name="description">The description of the scheduler event.</param>
        /// <param name="period">The period of the scheduler event.</param>
        /// <param name="position">The desired position in the scheduler event list. Lower position are first.</param>
        /// <returns>The created scheduler event instance object.</returns>
        public SchedulerEvent CreateEventInstance(string name, string description, Period period, int position = -1)
        {
            // A fresh Guid string is the identifier; the cast yields null when the repository
            // creates some other type for this object type.
            var instance = CreateObject(ObjectType, Guid.NewGuid().ToString()) as SchedulerEvent;

            if (instance != null)
            {
                instance.Name = name;
                instance.Description = description;
                instance.Period = period;
                // -1 appends to the end: with 3 existing events the new one gets position 3; any
                // other value is taken as given, so duplicates are possible.
                instance.Position = position == -1 ? Objects.Count : position;
            }

            return instance;
        }

        /// <summary>
        /// Refreshes the position of all the scheduler events.
        /// </summary>
        private void RefreshPosition()
        {
            // Renumbers all events to 0..n-1 in their current order, e.g. positions 0, 2, 5 become
            // 0, 1, 2 after a delete.
            var counter = 0;

            foreach (var schedulerEvent in GetEvents())
            {
                schedulerEvent.Position = counter;
                // Each renumbered event is also marked through the counter and committed one by
                // one, so other replicas see every event change.
                schedulerEvent.InternalCounter++;
                schedulerEvent.Commit();
                counter++;
            }
        }
    }
}
