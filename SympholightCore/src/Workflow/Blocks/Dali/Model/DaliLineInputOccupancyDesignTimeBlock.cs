/*
 * Design-time form of the presence sensor line block, bound to a target by targetId. It adds no
 * behaviour of its own and passes every argument straight to TargetBasedDesignTimeBlock, together
 * with the fixed value 80d used by the generic input line block as well.
 */
#region Using

using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using SympholightCore.Workflow.Model;

#endregion

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
   #region design time block

   internal class DaliLineInputOccupancyDesignTimeBlock : TargetBasedDesignTimeBlock
   {
      #region constructor, destructor

      internal DaliLineInputOccupancyDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId,
                                                double posX, double posY, Guid tabView, Guid blockId,
                                                WorkflowScheduleModes scheduleMode, Guid scheduleInstance) :
                                                   base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode,
                                                        scheduleInstance, 80d)
      {
      }

      #endregion
   }

   #endregion
}
