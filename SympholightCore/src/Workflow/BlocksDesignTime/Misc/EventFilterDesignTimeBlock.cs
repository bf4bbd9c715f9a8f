/*
 * Provides the design-time form of the Permit Event block with no behaviour of its own. Its three
 * constructors only forward to DesignTimeBlock and differ in whether a target id, and then a
 * hardware id, is passed. Each passes the same fixed 80 as the base's last argument, so changing
 * it means editing all three.
 */
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.BlocksDesignTime.Misc
{
    internal sealed class EventFilterDesignTimeBlock : DesignTimeBlock
    {
        /// <summary>
        /// The factory below uses only this overload, which passes no target id.
        /// </summary>
        public EventFilterDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, double posX, double posY, System.Guid tabView, System.Guid blockId,
            WorkflowScheduleModes scheduleMode, System.Guid scheduleInstance)
            : base(owner, type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
        }

        public EventFilterDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId, double posX, double posY, System.Guid tabView,
            System.Guid blockId, WorkflowScheduleModes scheduleMode, System.Guid scheduleInstance)
            : base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
        }

        public EventFilterDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId, string hardwareId, double posX, double posY,
            System.Guid tabView, System.Guid blockId, WorkflowScheduleModes scheduleMode, System.Guid scheduleInstance)
            : base(owner, type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
        }
    }
}
