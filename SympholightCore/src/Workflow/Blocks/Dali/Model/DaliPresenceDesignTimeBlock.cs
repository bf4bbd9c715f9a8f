/*
 * Design-time presence sensor block. It passes its target, hardware id, position and schedule to
 * the target-based base class, together with the presence block type and a fixed value of 80.
 */
using System;

using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Model;

sealed class DaliPresenceDesignTimeBlock : TargetBasedDesignTimeBlock
{
    public DaliPresenceDesignTimeBlock(
        IDesignTimeWorkflowModel owner, string? targetId, string? hardwareId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
    : base(owner, DaliPresenceBlock.Type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
    {
    }
}
