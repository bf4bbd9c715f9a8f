/*
 * Factory for time trigger design-time blocks, listed under a "Trigger" / "Time Trigger" hierarchy
 * entry. It holds one date-time provider and passes the same instance to every block it creates.
 * The targetId argument of CreateDesignTimeBlock is ignored.
 */
using System;
using Torverex.Base.Utils;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Factory for the <see cref="TimeTriggerDesignTimeBlock"/>.
    /// </summary>
    internal sealed class TimeTriggerDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private readonly IDateTimeProvider _dateTimeProvider;

        /// <summary>
        /// Declared static so it is available when the constructor passes it to the base class.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Trigger", "Time Trigger", 10, 4, String.Empty, "Use this block to react on time events, like every working day at 7am.");

        public TimeTriggerDesignTimeBlockFactory(IDateTimeProvider dateTimeProvider)
            : base(TimeTriggerBlock.Type, _hierarchyElement)
        {
            _dateTimeProvider = dateTimeProvider;
        }

        public override Boolean CreatesInstanceBasedBlocks
        {
            get { return false; }
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, String targetId, Double posX, Double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new TimeTriggerDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, _dateTimeProvider);
        }
    }
}
