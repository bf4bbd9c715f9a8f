/*
 * Gives the SymplTrace Sensor block type a design-time block, forwarding every constructor
 * argument unchanged to TargetBasedDesignTimeBlock with the type fixed to
 * SymplTraceSensorBlock.Type.
 */
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.SymplTrace.Model
{
    /// <summary>
    /// Defines a design time block for SymplTrace Sensors.
    /// </summary>
    internal sealed class SymplTraceSensorDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        /// <summary>
        /// The trailing 80d is a fixed base argument, the same value the controller design-time
        /// block passes.
        /// </summary>
        public SymplTraceSensorDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            string targetId,
            string hardwareId,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
            : base(owner, SymplTraceSensorBlock.Type, targetId, hardwareId, posX, posY,
                   tabView, blockId, scheduleMode, scheduleInstance, 80d)
        { }
    }
}
