/*
 * Design-time form of the generic input line block, bound to a target by targetId. It only
 * forwards its arguments to TargetBasedDesignTimeBlock, adding the fixed value 80d.
 */
#region Using

using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using SympholightCore.Workflow.Model;

#endregion

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
   #region design time block

   internal class DaliLineInputGenericDesignTimeBlock : TargetBasedDesignTimeBlock
   {
      #region constructor, destructor

      internal DaliLineInputGenericDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
         : base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d) {}

      #endregion
   }
   #endregion
}
