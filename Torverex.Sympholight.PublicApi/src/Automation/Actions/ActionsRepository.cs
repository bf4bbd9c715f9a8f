/*
 * Builds and tracks the public API's main actions on top of the generic actions repository, where
 * only the sequence kind is supported. Construct rebuilds an action from a stored type name, and
 * Create turns a client info object into a new action through CreateMainAction. The scheduler
 * event repository is taken from the pool here, or later through Owner. After every deletion or
 * reload it is asked to remove orphan actions.
 */
using System;
using System.Collections.Generic;
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Model.Automation.Actions;
using Torverex.Sympholight.PublicApi.Automation.Scheduler;

namespace Torverex.Sympholight.PublicApi.Automation.Actions
{
    [SingletonService(typeof(ActionsRepository), typeof(DistributedRepository))]
    public sealed class ActionsRepository : Model.Automation.Actions.ActionsRepository<MainAction>
    {
        /// <summary>
        /// Set in the constructor and, if still null, looked up again on the first deletion or
        /// reload; both handlers share it.
        /// </summary>
        private SchedulerEventRepository _schedulerEventRepository;

        public ActionsRepository(InstanceRepositoryPool instanceRepositoryPool,
          IEnumerable<FunctionRepository> functionRepositories)
          : base(instanceRepositoryPool, functionRepositories)
        {
            _schedulerEventRepository = instanceRepositoryPool.GetRepository<SchedulerEventRepository>();
        }

        protected override MainAction Construct(string type, string identifier)
        {
            MainAction mainAction = (MainAction) null;

            // Compared with the literal type name "SequenceAction"; any other type name returns
            // null rather than throwing.
            if (type == nameof(SequenceAction))
                mainAction = new SequenceAction((DistributedRepository) this, type, identifier);

            return mainAction;
        }

        public MainAction Create(MainActionInfo mainActionInfo)
        {
            MainAction mainAction = (MainAction) null;

            // The info must really be a SequenceActionInfo instance for this cast to succeed; any
            // other ObjectType value makes Create return null.
            if (mainActionInfo.ObjectType == SequenceActionInfo.ObjectType)
                mainAction = CreateMainAction((SequenceActionInfo) mainActionInfo) as MainAction;

            return mainAction;
        }

        protected override void OnObjectDeleted(MainAction oldObject)
        {
            base.OnObjectDeleted(oldObject);

            // Owner may be null here, in which case the lookup is skipped and the null-conditional
            // cleanup call below does nothing.
            if (this._schedulerEventRepository == (SchedulerEventRepository) null)
            {
                InstanceRepositoryPool owner = this.Owner;
                this._schedulerEventRepository =
                    owner != null ? owner.GetRepository<SchedulerEventRepository>() : (SchedulerEventRepository) null;
            }

            this._schedulerEventRepository?.RemoveOrphanActions();
        }

        protected override void OnReload()
        {
            base.OnReload();

            if (this._schedulerEventRepository == (SchedulerEventRepository) null)
            {
                // Unlike OnObjectDeleted, Owner is dereferenced without a null check, so it must
                // be set whenever a reload happens.
                this._schedulerEventRepository = this.Owner.GetRepository<SchedulerEventRepository>();
            }

            this._schedulerEventRepository?.RemoveOrphanActions();
        }

        private object CreateMainAction(SequenceActionInfo actionInfo)
        {
        // Both nullable fields are required for a sequence action; nameof on the member access
        // yields just "ActionType" or "SequenceIdentifier" as the parameter name. Position is
        // passed through unchecked.
        if (!actionInfo.ActionType.HasValue)
            throw new ArgumentNullException(nameof(actionInfo.ActionType));

        if (!actionInfo.SequenceIdentifier.HasValue)
            throw new ArgumentNullException(nameof(actionInfo.SequenceIdentifier));

        return base.CreateSequenceAction(
                                         actionInfo.Identifier,
                                         actionInfo.Name,
                                         actionInfo.Description,
                                         actionInfo.ActionType.Value,
                                         actionInfo.SequenceIdentifier.Value,
                                         actionInfo.Position);
        }
    }
}
