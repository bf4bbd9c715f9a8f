using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Model.Automation.Actions;
using Torverex.Model.Automation.Scheduler;
using Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions;
using Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Internal;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler
{
    /// <summary>
    /// The scheduler event repository ("SchedulerEvents") of the scheduler API: it creates, updates and reorders the events from the
    /// transfer objects of <see cref="SchedulerController"/> and lists their actions.
    /// </summary>
    [SingletonService(typeof(SchedulerEventRepository), typeof(DistributedRepository))]
    public sealed class SchedulerEventRepository : SchedulerEventRepository<SchedulerEvent>
    {
        private readonly ActionsRepository _actionsRepository;

        /// <summary>
        /// The actions repository is taken as a parameter so that it is in the pool before the base class looks it up.
        /// </summary>
        public SchedulerEventRepository(InstanceRepositoryPool instanceRepositoryPool,
            IEnumerable<FunctionRepository> functionRepositories,
            ActionsRepository actionsRepository)
            : base(instanceRepositoryPool, functionRepositories)
        {
            _actionsRepository = actionsRepository;
        }

        /// <summary>
        /// Creates an event with the values of the input and commits it.
        /// </summary>
        /// <param name="schedulerEventInfoInput">The event data.</param>
        /// <returns>The created event.</returns>
        public SchedulerEvent CreateEvent(SchedulerEventInfoInput schedulerEventInfoInput)
        {
            var schedulerEvent = CreateEventInstance(schedulerEventInfoInput.Name, schedulerEventInfoInput.Description, schedulerEventInfoInput.Period);

            if (schedulerEvent != null)
            {
                CopyValues(schedulerEventInfoInput, schedulerEvent);
                schedulerEvent.Commit();
            }

            return schedulerEvent;
        }

        /// <summary>
        /// Sets the values of the input on the event and commits it.
        /// </summary>
        /// <param name="schedulerEventInfoInput">The new event data.</param>
        /// <param name="schedulerEvent">The event to change.</param>
        /// <returns>The changed event.</returns>
        public SchedulerEvent UpdateEvent(SchedulerEventInfoInput schedulerEventInfoInput, SchedulerEvent schedulerEvent)
        {
            schedulerEvent.Name = schedulerEventInfoInput.Name;
            schedulerEvent.Description = schedulerEventInfoInput.Description;
            schedulerEvent.Period = schedulerEventInfoInput.Period;
            CopyValues(schedulerEventInfoInput, schedulerEvent);
            schedulerEvent.Commit();

            return schedulerEvent;
        }

        /// <summary>
        /// Moves the event to the given place in the ordered list and renumbers the others.
        /// </summary>
        /// <param name="schedulerEvent">The event to move.</param>
        /// <param name="position">The new position, from 0 to the number of events minus one.</param>
        /// <returns><c>false</c> if the position lies outside the list.</returns>
        public bool UpdatePosition(SchedulerEvent schedulerEvent, int position)
        {
            var events = GetEvents().Cast<SchedulerEvent>().ToList();

            if (position < 0 || position >= events.Count)
                return false;

            events.Remove(schedulerEvent);
            events.Insert(position, schedulerEvent);

            for (var index = 0; index < events.Count; index++)
            {
                if (events[index].Position != index)
                {
                    events[index].Position = index;
                    events[index].Commit();
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the begin and the end actions of the event as their typed output objects.
        /// </summary>
        /// <param name="schedulerEvent">The event.</param>
        public IEnumerable<MainActionInfoOutput> GetActions(SchedulerEvent schedulerEvent)
        {
            return schedulerEvent.BeginActions.Values.Where(action => action != null).Select(action => ActionsFactory.ConvertToMainActionInfoOutput(action, ActionExecutionType.Begin))
                                 .Concat(schedulerEvent.EndActions.Values.Where(action => action != null).Select(action => ActionsFactory.ConvertToMainActionInfoOutput(action, ActionExecutionType.End)))
                                 .Where(info => info != null)
                                 .ToList();
        }

        /// <summary>
        /// Gets the begin and the end actions of the event with their object types.
        /// </summary>
        /// <param name="schedulerEvent">The event.</param>
        public IEnumerable<MainActionInfoOutputEx> GetHyperlinkActions(SchedulerEvent schedulerEvent)
        {
            return schedulerEvent.BeginActions.Values.Where(action => action != null).Select(action => new MainActionInfoOutputEx(action, ActionExecutionType.Begin))
                                 .Concat(schedulerEvent.EndActions.Values.Where(action => action != null).Select(action => new MainActionInfoOutputEx(action, ActionExecutionType.End)))
                                 .ToList();
        }

        /// <summary>
        /// Drops the references to deleted actions from the begin and end lists of every event.
        /// </summary>
        public void RemoveOrphanActions()
        {
            foreach (var schedulerEvent in Objects)
            {
                var beginActions = schedulerEvent.BeginActions.Values.ToList();
                var endActions = schedulerEvent.EndActions.Values.ToList();

                if (beginActions.Contains(null) || endActions.Contains(null))
                {
                    schedulerEvent.BeginActions.Values = beginActions.Where(action => action != null).ToList();
                    schedulerEvent.EndActions.Values = endActions.Where(action => action != null).ToList();
                    schedulerEvent.Commit();
                }
            }
        }

        protected override SchedulerEvent Construct(string type, string identifier)
        {
            return type == ObjectType ? new SchedulerEvent(this, type, identifier, _actionsRepository) : null;
        }

        private static void CopyValues(SchedulerEventInfoInput schedulerEventInfoInput, SchedulerEvent schedulerEvent)
        {
            schedulerEvent.BeginDateTime = schedulerEventInfoInput.BeginDateTime;
            schedulerEvent.EndDateTime = schedulerEventInfoInput.EndDateTime;
            schedulerEvent.ModifiedDateTime = DateTime.UtcNow;
            schedulerEvent.DayPeriod = schedulerEventInfoInput.DayPeriod;
            schedulerEvent.WeekPeriod = schedulerEventInfoInput.WeekPeriod;
            schedulerEvent.SpecificWeekdays = (WeekDays)schedulerEventInfoInput.SpecificWeekdays;
            schedulerEvent.MonthlyReccuringDay = schedulerEventInfoInput.MonthlyReccuringDay;
            schedulerEvent.YearlyReccuringDay = schedulerEventInfoInput.YearlyReccuringDay;
            schedulerEvent.YearlyReccuringMonth = schedulerEventInfoInput.YearlyReccuringMonth;
            schedulerEvent.Duration = schedulerEventInfoInput.Duration;
        }
    }
}
