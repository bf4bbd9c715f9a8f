/*
 * Resets a group's control state to idle, an undefined switch state, daylight harvesting id 1 and
 * no master. For luminance lines it also refreshes the group level from the device's queried arc
 * level.
 */
using Torverex.Base.Utils;
using Torverex.Dali.Groups.Internal;
using System;

namespace Torverex.Dali.Groups
{
  internal sealed class DaliSetLevelGroupCommand : DaliGroupManagerCommand
  {
    private readonly Guid _deviceId;

    internal DaliSetLevelGroupCommand(DaliGroupManager daliManager, Guid groupId, Guid deviceId)
        : base(daliManager, groupId, "Dali set level")
    {
      _deviceId = deviceId;
    }

    internal override void TriggerTransmission()
    {
      if (!HandleCommandErrorsAndRetrieveLineAndGroupAndDaliDevice(
          out string msg, out GroupCommandLogLevel level, GroupId, _deviceId, out var group, out var lineGroup, out var queryDevice))
      {
        LogCommand(msg, level);
        // Unlike the other commands, this one goes on whenever the group exists, even if the line
        // group or query device was not found.
        if (group == null)
        {
          return;
        }
      }

      group.LastCommandExecutionTimeMicroSeconds = HighResolutionCounter.Microseconds;
      group.CurrentGroupJob = DaliGroup.GroupJob.Idle;
      group.SwitchState = DaliGroup.GroupState.Undefined;
      group.DaylightHarvestingId = 1;
      group.MasterDaliControlId = Guid.Empty;

      // A non-null queryDevice implies lineGroup was found, because the helper looks up the device
      // only after the line group.
      if ((queryDevice != null) && (lineGroup.SubGroupType == DaliSubGroupType.Luminance))
      {
        group.LastArcPercentLevel =
            DaliGeneric.ConvertArcByteToPercent(queryDevice.CurrentDimmingCurve, queryDevice.QueriedArcLevel.Value, false);
      }
    }
  }
}
