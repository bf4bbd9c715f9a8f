/*
 * Creates time condition runtime blocks and gives every one of them the same date/time provider
 * that was passed to the factory.
 */
using System;
using Torverex.Base.Utils;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class TimeConditionRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly IDateTimeProvider _dateTimeProvider;

        public TimeConditionRuntimeBlockFactory(IDateTimeProvider dateTimeProvider) : base(TimeConditionBlock.Type)
        {
            _dateTimeProvider = dateTimeProvider;
        }

        /// <summary>
        /// The provider is the only argument added to those the engine supplies; the rest are
        /// forwarded unchanged.
        /// </summary>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new TimeConditionRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, _dateTimeProvider);
        }
    }
}
