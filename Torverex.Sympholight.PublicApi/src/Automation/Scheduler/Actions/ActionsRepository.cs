/*
 * Holds the scheduler's main actions, which are sequence actions and DALI group actions, and
 * builds them from transfer objects. Each Create overload unpacks its info object and passes the
 * fields to a matching base-class factory method. Construct maps a stored type string to the
 * concrete action class. Commit walks every held action. After a deletion, the event repository is
 * asked to remove orphan actions.
 */
using System;
using System.Collections.Generic;
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Model.Automation.Actions;
using Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Internal;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions
{
    /// <summary>
    /// The actions repository ("AutomationActions") of the scheduler API: it holds the sequence and DALI group actions of the scheduler
    /// events and creates them from the transfer objects of <see cref="SchedulerController"/>.
    /// </summary>
    [SingletonService(typeof(ActionsRepository), typeof(DistributedRepository))]
    public sealed class ActionsRepository : ActionsRepository<MainAction>
    {
        /// <summary>
        /// Set on the first deletion by a lookup through Owner. It stays null while Owner is null
        /// or has no such repository, so the lookup is tried again on later deletions.
        /// </summary>
        private SchedulerEventRepository _schedulerEventRepository;

        /// <summary>
        /// Both arguments are only handed on to the base class; nothing here keeps them.
        /// </summary>
        public ActionsRepository(InstanceRepositoryPool instanceRepositoryPool,
          IEnumerable<FunctionRepository> functionRepositories)
          : base(instanceRepositoryPool, functionRepositories)
        {
        }

        /// <summary>
        /// Commits the pending changes of every action.
        /// </summary>
        public void Commit()
        {
            // Each action commits its own pending changes, one after another in the order Objects
            // yields them.
            foreach (var action in Objects)
            {
                action.Commit();
            }
        }

        public MainAction Create(SequenceActionInfo info)
        {
            // Both values are nullable on the transfer object but required for a sequence action.
            if (!info.ActionType.HasValue)
                throw new ArgumentNullException(nameof(info.ActionType));

            if (!info.SequenceIdentifier.HasValue)
                throw new ArgumentNullException(nameof(info.SequenceIdentifier));

            // Only the two nullable values are checked; identifier, name, description and position
            // pass through here unchecked.
            return CreateSequenceAction(info.Identifier, info.Name, info.Description, info.ActionType.Value, info.SequenceIdentifier.Value, info.Position);
        }

        public MainAction Create(DaliGroupSceneNumberActionInfo info)
        {
            // None of the DALI group overloads check anything themselves. They differ only in the
            // payload placed between the description and the group identifier: scene number,
            // brightness level, temperature, hue/saturation/luminance, or daylight target with
            // ramp flag and gradient.
            return CreateDaliGroupSceneNumberAction(info.Identifier, info.Name, info.Description, info.SceneNumber, info.DaliGroupIdentifier, info.Position);
        }

        public MainAction Create(DaliGroupBrightnessActionInfo info)
        {
            return CreateDaliGroupBrightnessAction(info.Identifier, info.Name, info.Description, info.BrightLevel, info.DaliGroupIdentifier, info.Position);
        }

        public MainAction Create(DaliGroupOffActionInfo info)
        {
            return CreateDaliGroupOffAction(info.Identifier, info.Name, info.Description, info.DaliGroupIdentifier, info.Position);
        }

        public MainAction Create(DaliGroupOnActionInfo info)
        {
            return CreateDaliGroupOnAction(info.Identifier, info.Name, info.Description, info.DaliGroupIdentifier, info.Position);
        }

        public MainAction Create(DaliGroupColorTemperatureActionInfo info)
        {
            return CreateDaliGroupColorTemperatureAction(info.Identifier, info.Name, info.Description, info.Temperature, info.DaliGroupIdentifier, info.Position);
        }

        public MainAction Create(DaliGroupColorHslActionInfo info)
        {
            return CreateDaliGroupColorHslAction(info.Identifier, info.Name, info.Description, info.Hue, info.Saturation, info.Luminance, info.DaliGroupIdentifier, info.Position);
        }

        public MainAction Create(DaliGroupDaylightHarvestActionInfo info)
        {
            return CreateDaliGroupDaylightHarvestAction(info.Identifier, info.Name, info.Description, info.TargetValue, info.IsRamp, info.RampGradient, info.DaliGroupIdentifier, info.Position);
        }

        /// <summary>
        /// Each case passes this repository, the type string and the identifier to the concrete
        /// action's constructor, so every branch must match the ObjectType constant of the class it
        /// creates.
        /// </summary>
        protected override MainAction Construct(string type, string identifier)
        {
            switch (type)
            {
                case SequenceAction.ObjectType:
                    return new SequenceAction(this, type, identifier);
                case DaliGroupSceneNumberAction.ObjectType:
                    return new DaliGroupSceneNumberAction(this, type, identifier);
                case DaliGroupBrightnessAction.ObjectType:
                    return new DaliGroupBrightnessAction(this, type, identifier);
                case DaliGroupOffAction.ObjectType:
                    return new DaliGroupOffAction(this, type, identifier);
                case DaliGroupOnAction.ObjectType:
                    return new DaliGroupOnAction(this, type, identifier);
                case DaliGroupColorTemperatureAction.ObjectType:
                    return new DaliGroupColorTemperatureAction(this, type, identifier);
                case DaliGroupColorHslAction.ObjectType:
                    return new DaliGroupColorHslAction(this, type, identifier);
                case DaliGroupDaylightHarvestAction.ObjectType:
                    return new DaliGroupDaylightHarvestAction(this, type, identifier);
                // An unrecognised type string yields null instead of an exception; handling that
                // null is left to the base class.
                default:
                    return null;
            }
        }

        /// <summary>
        /// A deleted action leaves the begin and end lists of the events (as the older sequence-only repository did).
        /// </summary>
        protected override void OnObjectDeleted(MainAction oldObject)
        {
            base.OnObjectDeleted(oldObject);

            // The lookup is skipped once a repository has been cached, so later deletions reuse
            // it.
            _schedulerEventRepository ??= Owner?.GetRepository<SchedulerEventRepository>();
            // If no event repository could be found, the orphan cleanup is skipped without error.
            _schedulerEventRepository?.RemoveOrphanActions();
        }
    }
}
