/*
 * Stores a new daylight harvesting id on a group found only by its group id, with no device lookup
 * or ready check; ramp commands later go on only when their id equals this value and it is not 0.
 */
using System;
using Torverex.Dali.Groups.Internal;

namespace Torverex.Dali.Groups
{
  public class DaliSetDaylightHarvestingIdGroupCommand : DaliGroupManagerCommand
  {
    public readonly uint DaylightHarvestingId;

    internal DaliSetDaylightHarvestingIdGroupCommand(DaliGroupManager daliManager, Guid groupId, uint daylightHarvestingId)
        : base(daliManager, groupId, "Dali set daylight harvesting id")
    {
      DaylightHarvestingId = daylightHarvestingId;
    }

    internal override void TriggerTransmission()
    {
      if (!HandleCommandErrorsAndRetrieveLineAndGroup(
          out string msg, out GroupCommandLogLevel level, this.GroupId, out var group))
      {
        LogCommand(msg, level);
        return;
      }

      group.DaylightHarvestingId = DaylightHarvestingId;
    }
  }
}
