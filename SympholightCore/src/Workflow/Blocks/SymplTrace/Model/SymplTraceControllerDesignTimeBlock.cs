/*
 * Gives the SymplTrace Controller block type a design-time block, forwarding every constructor
 * argument unchanged to TargetBasedDesignTimeBlock with the type fixed to
 * SymplTraceControllerBlock.Type.
 */
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.SymplTrace.Model
{
    /// <summary>
    /// Defines a design time block for SymplTrace
    /// Controllers.
    /// </summary>
    internal sealed class SymplTraceControllerDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        /// <summary>
        /// The trailing 80d is a fixed base argument, the same value the SymplTrace Sensor
        /// design-time block passes.
        /// </summary>
        public SymplTraceControllerDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            string targetId,
            string hardwareId,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
            : base(owner, SymplTraceControllerBlock.Type, targetId, hardwareId, posX, posY,
                   tabView, blockId, scheduleMode, scheduleInstance, 80d)
        { }
    }
}
