/*
 * Prepares a timed ramp of a group toward a new arc level when the command's daylight harvesting
 * id matches the group's. It registers the device as the group's standard master in the manager,
 * then fills the group's ramping fields and timestamps. It does not send any command itself.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Dali.Groups.Internal;

namespace Torverex.Dali.Groups
{
  internal sealed class DaliRampArcLevelGroupCommand : DaliGroupManagerCommand
  {
    internal readonly Guid DeviceId;
    internal readonly double DimDurationInSeconds;
    internal readonly byte NewArcLevel;
    internal readonly uint DaylightHarvestingId;

    public DaliRampArcLevelGroupCommand(DaliGroupManager daliManager, Guid groupId, Guid deviceId,
        byte newArcLevel, double dimDurationInSeconds, uint daylightHarvestingId)
        : base(daliManager, groupId, "Dali direct arc level")
    {
      DeviceId = deviceId;
      NewArcLevel = newArcLevel;
      DimDurationInSeconds = dimDurationInSeconds;
      DaylightHarvestingId = daylightHarvestingId;
    }

    internal override void TriggerTransmission()
    {
      if (!HandleCommandErrorsAndRetrieveLineAndGroupAndDaliDeviceIfOk(
          out string msg, out GroupCommandLogLevel level, GroupId, DeviceId, out var group, out var lineGroup, out var queryDevice))
      {
        LogCommand(msg, level);
        if ((queryDevice == null) || (group == null) || (lineGroup == null))
        {
          return;
        }
      }

      // A group id of 0 rejects every ramp; otherwise only a command carrying the same id goes on.
      if ((group.DaylightHarvestingId == 0) || (group.DaylightHarvestingId != DaylightHarvestingId))
      {
        return;
      }

      if (queryDevice.IsSimulatorDevice)
      {
        return;
      }

      // Adds the device as the group's master or replaces a different one. queryDevice must be a
      // DaliControlDevice here, or the cast throws InvalidCastException.
      if (GroupManager.ArcLevelCommandTriggerStdMasterId.ContainsKey(GroupId))
      {
        if (GroupManager.ArcLevelCommandTriggerStdMasterId[GroupId].DeviceId != DeviceId)
        {
          GroupManager.ArcLevelCommandTriggerStdMasterId[GroupId] = (DaliControlDevice)queryDevice;
        }
      }
      else
      {
        GroupManager.ArcLevelCommandTriggerStdMasterId.Add(GroupId, (DaliControlDevice)queryDevice);
      }

      group.CurrentGroupJob = DaliGroup.GroupJob.StdArcLevelRamping;
      group.DelayedStart = HighResolutionCounter.Microseconds;
      group.LastCommandExecutionTimeMicroSeconds = group.DelayedStart;
      group.MasterDaliControlId = DeviceId;

      var curveType = queryDevice.CurrentDimmingCurve;
      var percent =
          DaliGeneric.ConvertArcByteToPercent(curveType, NewArcLevel, false) -
          DaliGeneric.ConvertArcByteToPercent(curveType, queryDevice.CurrentArcLevel, false);
      // The duration is the percent distance divided by DimDurationInSeconds, truncated to whole
      // seconds. For example, a target of 80 percent and a current level of 30 percent with
      // DimDurationInSeconds 10 give an end 5 seconds after DelayedStart.
      group.RampingEndTimeMicroSeconds = TimeUtils.AddSecondsToMicros(group.DelayedStart, 
          (long)(Math.Abs(percent) / DimDurationInSeconds));
      group.RampingCurrentArcLevel = queryDevice.CurrentArcLevel;
      group.RampingTargetLightLevel = NewArcLevel;
      // The sign gives the direction: positive when ramping up, and negative when ramping down or
      // when already at the target.
      group.RampingStepSizeInPercent = group.RampingCurrentArcLevel < group.RampingTargetLightLevel ? 
          DimDurationInSeconds : DimDurationInSeconds * -1;
      group.RampingTransmissionIntv = 0xFF;
    }
  }
}
