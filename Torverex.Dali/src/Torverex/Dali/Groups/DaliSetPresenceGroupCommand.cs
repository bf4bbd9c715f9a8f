/*
 * Applies a presence event to a group. It reads the group's light level and the device's
 * configured minimum and maximum as percentages, and from them derives a new On or Off switch
 * state. Evaluate mode switches by those thresholds, and Toggle mode flips the stored state. The
 * device becomes the group's master, and the group's job becomes presence handling with daylight
 * harvesting id 1.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Dali.Groups.Internal;

namespace Torverex.Dali.Groups
{
  internal sealed class DaliSetPresenceGroupCommand : DaliGroupManagerCommand
  {
    public enum SwitchMode
    {
      Evaluate,
      Toggle
    }

    internal readonly Guid DeviceId;
    internal readonly SwitchMode Mode;

    internal DaliSetPresenceGroupCommand(
        DaliGroupManager daliManager, Guid groupId, Guid deviceId, SwitchMode mode)
        : base(daliManager, groupId, "Dali presence")
    {
      DeviceId = deviceId;
      Mode = mode;
    }

    internal override void TriggerTransmission()
    {
      if (!HandleCommandErrorsAndRetrieveLineAndGroupAndDaliDeviceIfOk(
          out string msg, out GroupCommandLogLevel level, GroupId, DeviceId, out var group, out var lineGroup, out var queryDevice))
      {
        // A device that was found but is not ready is logged at Info, and processing continues.
        LogCommand(msg, level);
        if ((queryDevice == null) || (group == null) || (lineGroup == null))
        {
          return;
        }
      }

      // Luminance lines use the device's actual arc level, and other lines use the group's stored
      // LastArcPercentLevel.
      var percentLightLevel = 
          lineGroup.SubGroupType == DaliSubGroupType.Luminance ?
              DaliGeneric.ConvertArcByteToPercent(queryDevice.CurrentDimmingCurve, queryDevice.ActualArcLevel.Value, false) :
              group.LastArcPercentLevel;
      var percentMinLight =
          DaliGeneric.ConvertArcByteToPercent(queryDevice.CurrentDimmingCurve, queryDevice.ConfigArcLevelMin.Value, false);
      var percentMaxLight =
          DaliGeneric.ConvertArcByteToPercent(queryDevice.CurrentDimmingCurve, queryDevice.ConfigArcLevelMax.Value, false);

      // A dark group or a simulator device leaves everything unchanged, including the master
      // registration below.
      if ((queryDevice.IsSimulatorDevice) || (percentLightLevel <= 0))
      {
        return;
      }

      // queryDevice must be a DaliControlDevice for the casts below, or they throw
      // InvalidCastException.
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

      group.CurrentGroupJob = DaliGroup.GroupJob.StdArcLevelPresence;
      // Uses SwitchState as the old state, so a toggle flips the current state
      // of the group.
      group.SwitchState = GetNewState(percentLightLevel, percentMinLight, percentMaxLight, group.SwitchState, Mode);
      group.DaylightHarvestingId = 1;
      group.LastCommandExecutionTimeMicroSeconds = HighResolutionCounter.Microseconds;
      group.MasterDaliControlId = DeviceId;
    }

    /// <summary>
    /// In Evaluate mode with a minimum of 10 and a maximum of 90 percent, level 95 gives On, 5
    /// gives Off and 50 keeps oldState. In Toggle mode On and Off swap, and Undefined becomes On
    /// only when the level reaches the maximum. Any other mode value returns Undefined.
    /// </summary>
    private static DaliGroup.GroupState GetNewState(double lightLevel, double minLightLevel, double maxLightLevel,
        DaliGroup.GroupState oldState, SwitchMode mode)
    {
      DaliGroup.GroupState newState = DaliGroup.GroupState.Undefined;
      switch (mode)
      {
        case SwitchMode.Evaluate:
          if (lightLevel >= maxLightLevel)
          {
            newState = DaliGroup.GroupState.On;
          }
          else if (lightLevel <= minLightLevel)
          {
            newState = DaliGroup.GroupState.Off;
          }
          else
          {
            newState = oldState;
          }
          break;

        case SwitchMode.Toggle:
          switch (oldState)
          {
            case DaliGroup.GroupState.Undefined:
              newState = (lightLevel >= maxLightLevel) ? DaliGroup.GroupState.On : DaliGroup.GroupState.Off;
              break;
            case DaliGroup.GroupState.On:
              newState = DaliGroup.GroupState.Off;
              break;
            case DaliGroup.GroupState.Off:
              newState = DaliGroup.GroupState.On;
              break;
          }
          break;
      }
      return newState;
    }
  }
}
