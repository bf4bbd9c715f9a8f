/*
 * Switches a group on at its last on level and queues a set-arc command for the whole group. For
 * luminance lines the level comes from the device's LastArcLevel, and otherwise from the group's
 * LastOnArcPercentLevel.
 */
using System;
using Torverex.Dali.Groups.Internal;

namespace Torverex.Dali.Groups
{
  public class DaliOnGroupCommand : DaliGroupManagerCommand
  {
    internal readonly Guid DeviceId;

    internal DaliOnGroupCommand(DaliGroupManager daliManager, Guid groupId, Guid deviceId)
        : base(daliManager, groupId, "Dali on")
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

      double percentLight = 
          lineGroup.SubGroupType == DaliSubGroupType.Luminance ?
              DaliGeneric.ConvertArcByteToPercent(queryDevice.CurrentDimmingCurve, queryDevice.LastArcLevel.Value, false) :
              group.LastOnArcPercentLevel;

      byte newArcLevel = DaliGeneric.ConvertArcPercentToByte(queryDevice.CurrentDimmingCurve, percentLight, false);

      // A percentage that converts to arc byte 0 would leave the lights off, so the device's
      // configured minimum is used instead.
      if (newArcLevel == 0)
      {
        newArcLevel = queryDevice.ConfigArcLevelMin.Value;
      }

      // Stored from the byte rather than from percentLight, so the group records the level
      // actually sent after rounding to a byte.
      group.LastArcPercentLevel = 
          DaliGeneric.ConvertArcByteToPercent(queryDevice.CurrentDimmingCurve, newArcLevel, false);

      GroupManager.AddInstantGroupCommand(
          new DaliInstantGroupCommand(
              GroupId,
              DaliInstantGroupCommand.GroupCommandType.StdSetArcValue,
              newArcLevel,
              Guid.Empty,
              true));
    }
  }
}
