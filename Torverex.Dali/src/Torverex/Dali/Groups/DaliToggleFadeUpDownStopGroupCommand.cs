/*
 * Stops a fade toggle. Once the virtual group is found, it is made idle and due now, its fade
 * direction is cleared and its reference ballast id is emptied. For luminance devices, its target
 * luminance is then resynchronised to the ballast's confirmed target level.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Dali.Engine;

namespace Torverex.Dali.Groups
{
    internal class DaliToggleFadeUpDownStopGroupCommand : DaliGroupManagerCommand
    {
        readonly Guid _referenceBallastId;

        internal DaliToggleFadeUpDownStopGroupCommand(DaliGroupManager groupManager, Guid groupId, Guid referenceBallastId) : base(groupManager, groupId, "ToggleFadeUpDownStop")
        {
            _referenceBallastId = referenceBallastId;
        }

        internal override void Execute()
        {
            if (!CheckVirtualGroupVirtualReferencedBallast(out var errorText, out var logLevel, GroupId, _referenceBallastId, out var virtualGroup, out var virtualDevice, out var referenceBallast))
            {
                LogTextMessage(errorText, logLevel);
                // This check does not require an arc value, and only a missing group aborts.
                if (virtualGroup == null) { return; }
            }

            virtualGroup.NextGroupJobInMicros = HighResolutionCounter.Microseconds;
            virtualGroup.CurrentGroupJob = DaliVirtualGroup.GroupJob.None;
            // Clearing the direction makes the setter save the finished fade direction as
            // LastFadeDirection for the next start.
            virtualGroup.CurrentFadeDirection = DaliVirtualGroup.FadeDirection.None;
            virtualGroup.DaylightHarvestingId = 1;
            virtualGroup.ReferenceBallastId = Guid.Empty;

            if (referenceBallast != null && virtualDevice.SubGroupType == DaliSubGroupType.Luminance)
            {
                virtualGroup.TargetLuminance = DaliGeneric.ConvertArcByteToPercent(referenceBallast.CurrentDimmingCurve, referenceBallast.PropObjTargetLevel.ConfirmedValue);
            }
        }
    }
}
