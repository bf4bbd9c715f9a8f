/*
 * Toggles a group on or off based on its target luminance. For luminance devices, both the target
 * and the last active value come from the reference ballast; otherwise they come from the virtual
 * group. The group is then either switched to its last active level or sent an off command.
 */
using System;
using Torverex.Dali.Engine;

namespace Torverex.Dali.Groups
{
    internal class DaliToggleOnOffGroupCommand : DaliGroupManagerCommand
    {
        internal readonly Guid ReferenceBallastId;

        internal DaliToggleOnOffGroupCommand(DaliGroupManager groupManager, Guid groupId, Guid referenceBallastId)
            : base(groupManager, groupId, "ToggleOnOff")
        {
            ReferenceBallastId = referenceBallastId;
        }

        internal override void Execute()
        {
            if (!CheckVirtualGroupVirtualReferencedBallastArcValue(out var errorText, out var logLevel, GroupId, ReferenceBallastId, out var virtualGroup, out var virtualDevice, out var referenceBallast))
            {
                LogTextMessage(errorText, logLevel);
                if (referenceBallast == null || virtualGroup == null || virtualDevice == null) { return; }
            }

            var targetLuminance = virtualDevice.SubGroupType == DaliSubGroupType.Luminance ? DaliGeneric.ConvertArcByteToPercent(referenceBallast.CurrentDimmingCurve, referenceBallast.PropObjTargetLevel.ConfirmedValue) : virtualGroup.TargetLuminance;
            var lastActiveLuminance = virtualDevice.SubGroupType == DaliSubGroupType.Luminance ? DaliGeneric.ConvertArcByteToPercent(referenceBallast.CurrentDimmingCurve, referenceBallast.PropObjLastActiveLevel.Value) : virtualGroup.LastActiveTargetLuminance;

            // Any target below 0.07 % counts as off.
            if (Math.Abs(targetLuminance) < 0.07)
            {
                // group light is off
                var arcValue = DaliGeneric.ConvertArcPercentToByte(referenceBallast.CurrentDimmingCurve, lastActiveLuminance);
                // A last active level that maps to arc 0 is replaced by the ballast's minimum
                // level, so the on branch sends 0 only if that minimum is 0.
                if (arcValue == 0) { arcValue = referenceBallast.PropObjMinLevel.Value; }
                // Storing the percent converted back from the byte keeps TargetLuminance on the
                // arc grid rather than at the raw last active value.
                virtualGroup.TargetLuminance = DaliGeneric.ConvertArcByteToPercent(referenceBallast.CurrentDimmingCurve, arcValue);
                GroupManager.ExecuteInstantGroupCommand(new DaliInstantGroupCommand(GroupId, DaliInstantGroupCommand.GroupCommandType.StdSetArcValue, arcValue));
            }
            else
            {
                // group light is on
                GroupManager.ExecuteInstantGroupCommand(new DaliInstantGroupCommand(GroupId, DaliInstantGroupCommand.GroupCommandType.StdOff, 0));
                // Setting 0 does not touch LastActiveTargetLuminance, which the setter updates
                // only for positive values, so the next toggle on restores it.
                virtualGroup.TargetLuminance = 0;
            }
        }
    }
}
