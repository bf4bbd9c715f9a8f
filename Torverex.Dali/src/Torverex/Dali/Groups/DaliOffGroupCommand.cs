/*
 * Acts as an off switch that turns a group back on when it is already dark. It reads the current
 * and last light levels, taken from the device for luminance lines or from the group's stored
 * percentages otherwise. It then queues either a set-arc command at the last level or an off
 * command.
 */
using System;
using Torverex.Dali.Groups.Internal;

namespace Torverex.Dali.Groups
{
  internal sealed class DaliOffGroupCommand : DaliGroupManagerCommand
  {
    internal readonly Guid DeviceId;

    internal DaliOffGroupCommand(DaliGroupManager daliManager, Guid groupId, Guid deviceId)
        : base(daliManager, groupId, "Dali off")
    {
      DeviceId = deviceId;
    }

    internal override void TriggerTransmission()
    {
      if (!HandleCommandErrorsAndRetrieveLineAndGroupAndDaliDeviceIfOk(
          out string msg, out var level, GroupId, DeviceId, out var group, out var lineGroup, out var queryDevice))
      {
        LogCommand(msg, level);
        if ((queryDevice == null) || (group == null) || (lineGroup == null))
        {
          return;
        }
      }

      var currentLightLevel =
          lineGroup.SubGroupType == DaliSubGroupType.Luminance ?
              DaliGeneric.ConvertArcByteToPercent(queryDevice.CurrentDimmingCurve, queryDevice.QueriedArcLevel.Value, false) :
              group.LastArcPercentLevel;
      var lastLightLevel =
          lineGroup.SubGroupType == DaliSubGroupType.Luminance ?
              DaliGeneric.ConvertArcByteToPercent(queryDevice.CurrentDimmingCurve, queryDevice.LastArcLevel.Value, false) :
              group.LastOnArcPercentLevel;

      // A current level under 0.07 percent counts as off, so the group is restored to its last
      // level instead. An arc byte of 0 is raised to the device's configured minimum so the group
      // actually lights.
      if (Math.Abs(currentLightLevel) < 0.07)
      {
        byte newArcLevel = DaliGeneric.ConvertArcPercentToByte(queryDevice.CurrentDimmingCurve, lastLightLevel, false);
        if (newArcLevel == 0)
        {
          newArcLevel = queryDevice.ConfigArcLevelMin.Value;
        }

        group.LastArcPercentLevel =
            DaliGeneric.ConvertArcByteToPercent(queryDevice.CurrentDimmingCurve, newArcLevel, false);
        GroupManager.AddInstantGroupCommand(new DaliInstantGroupCommand(
            GroupId, DaliInstantGroupCommand.GroupCommandType.StdSetArcValue, newArcLevel, Guid.Empty, true));
        return;
      }

      GroupManager.AddInstantGroupCommand(new DaliInstantGroupCommand(
          GroupId, DaliInstantGroupCommand.GroupCommandType.StdOff, 0, Guid.Empty, true));
      // Setting 0 keeps LastOnArcPercentLevel, because the DaliGroup setter only copies positive
      // values into it.
      group.LastArcPercentLevel = 0;
    }
  }
}
