using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Defines a design-time version of the system status block
    /// </summary>
    internal sealed class SystemStatusDesignTimeBlock : DesignTimeBlock
    {
        /// <summary>
        /// Creates a new <see cref="SystemStatusDesignTimeBlock"/>.
        /// </summary>
        public SystemStatusDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, SystemStatusBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80D)
        {
        }
    }
}
