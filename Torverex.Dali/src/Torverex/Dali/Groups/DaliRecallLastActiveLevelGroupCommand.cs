/*
 * Restores a group to the reference ballast's last active level. After validation, the level is
 * converted through the ballast's dimming curve and stored as the group's target luminance. It is
 * then sent to the group as an instant set-arc-value command tagged with the reference ballast.
 */
using System;
using Torverex.Dali.Engine;

namespace Torverex.Dali.Groups
{
    internal class DaliRecallLastActiveLevelGroupCommand : DaliGroupManagerCommand
    {
        internal readonly Guid ReferenceBallastId;

        public DaliRecallLastActiveLevelGroupCommand(DaliGroupManager groupManager, Guid groupId, Guid referenceBallastId)
            : base(groupManager, groupId, "RecallLastActiveLevel")
        {
            ReferenceBallastId = referenceBallastId;
        }

        internal override void Execute()
        {
            if (!CheckVirtualGroupVirtualReferencedBallastArcValue(out var errorText, out var logLevel, GroupId, ReferenceBallastId, out var virtualGroup, out var virtualDevice, out var referenceBallast))
            {
                LogTextMessage(errorText, logLevel);
                // Execution continues after a logged failed check as long as ballast, group and
                // device were all resolved.
                if (referenceBallast == null || virtualGroup == null || virtualDevice == null) { return; }
            }

            var lastActiveLevel = referenceBallast.PropObjLastActiveLevel.Value;
            virtualGroup.ReferenceBallastId = ReferenceBallastId;
            // Setting TargetLuminance before sending also notifies any registered luminance
            // callback when the value changes.
            virtualGroup.TargetLuminance = DaliGeneric.ConvertArcByteToPercent(referenceBallast.CurrentDimmingCurve, lastActiveLevel);
            GroupManager.ExecuteInstantGroupCommand(new DaliInstantGroupCommand(GroupId, DaliInstantGroupCommand.GroupCommandType.StdSetArcValue, lastActiveLevel, ReferenceBallastId));
        }
    }
}
