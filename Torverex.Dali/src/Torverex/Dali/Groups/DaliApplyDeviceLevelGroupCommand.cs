/*
 * Copies one device's last arc level onto its whole group. After the shared lookup in the base
 * class, it makes the device the group's master, stores the level as a percentage on the group,
 * and queues an instant set-arc command for the group.
 */
using System;
using Torverex.Dali.Groups.Internal;

namespace Torverex.Dali.Groups
{
  internal sealed class DaliApplyDeviceLevelGroupCommand : DaliGroupManagerCommand
  {
    internal readonly Guid DeviceId;

    public DaliApplyDeviceLevelGroupCommand(DaliGroupManager daliManager, Guid groupId, Guid deviceId)
        : base(daliManager, groupId, "Dali apply device level")
    {
      DeviceId = deviceId;
    }

    internal override void TriggerTransmission()
    {
      if (!HandleCommandErrorsAndRetrieveLineAndGroupAndDaliDeviceIfOk(
          out string msg, out GroupCommandLogLevel level, GroupId, DeviceId, out var group, out var lineGroup, out var queryDevice))
      {
        LogCommand(msg, level);
        // If the group, line group and device were all found but the device is not ready, the Info
        // message is logged and the command still goes on.
        if ((queryDevice == null) || (group == null) || (lineGroup == null))
        {
          return;
        }
      }

      // Nothing to apply while the device has no last arc level recorded yet.
      if (!queryDevice.LastArcLevel.HasValue)
      {
        return;
      }
      byte arcLevel = queryDevice.LastArcLevel.Value;
      group.MasterDaliControlId = DeviceId;
      group.LastArcPercentLevel =
          DaliGeneric.ConvertArcByteToPercent(queryDevice.CurrentDimmingCurve, arcLevel, false);

      GroupManager.AddInstantGroupCommand(
          new DaliInstantGroupCommand(
              GroupId,
              DaliInstantGroupCommand.GroupCommandType.StdSetArcValue,
              arcLevel,
              DeviceId,
              true));
    }
  }
}
