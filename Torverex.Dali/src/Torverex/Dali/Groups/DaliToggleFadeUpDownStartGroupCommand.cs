/*
 * Starts a fade toggle for a group. It validates the group, member device and reference ballast,
 * and derives the current, minimum and maximum luminance in percent from the ballast's dimming
 * curve. It then marks the virtual group as Fading, choosing the direction from the limits or from
 * the previous fade. The ballast becomes the group's processing reference device, and the job is
 * made due immediately.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Dali.Engine;
using static Torverex.Dali.Groups.DaliToggleFadeUpDownStartGroupCommand.FadeDirectionInitType;

namespace Torverex.Dali.Groups
{
    internal class DaliToggleFadeUpDownStartGroupCommand : DaliGroupManagerCommand
    {
        internal readonly Guid ReferenceBallastId;
        internal readonly FadeDirectionInitType DirectionInitType;

        internal DaliToggleFadeUpDownStartGroupCommand(DaliGroupManager groupManager, Guid groupId, Guid referenceBallastId, FadeDirectionInitType directionInitType)
            : base(groupManager, groupId, "ToggleFadeUpDownStart")
        {
            ReferenceBallastId = referenceBallastId;
            DirectionInitType = directionInitType;
        }

        internal override void Execute()
        {
            if (!CheckVirtualGroupVirtualReferencedBallastArcValue(out var errorText, out var logLevel, GroupId, ReferenceBallastId, out var virtualGroup, out var virtualDevice, out var referenceBallast))
            {
                LogTextMessage(errorText, logLevel);
                if (referenceBallast == null || virtualGroup == null || virtualDevice == null) { return; }
            }

            var curve = referenceBallast.CurrentDimmingCurve;
            // Luminance devices report the ballast's current level; colour-emulating devices fall
            // back to the group's stored target luminance.
            var currentLuminance = virtualDevice.SubGroupType == DaliSubGroupType.Luminance
                ? DaliGeneric.ConvertArcByteToPercent(curve, referenceBallast.PropObjCurrentLevel.Value)
                : virtualGroup.TargetLuminance;
            var minLuminance = DaliGeneric.ConvertArcByteToPercent(curve, referenceBallast.PropObjMinLevel.Value);
            var maxLuminance = DaliGeneric.ConvertArcByteToPercent(curve, referenceBallast.PropObjMaxLevel.Value);
            // Nothing starts on a simulator ballast or while the group is at 0 % or below, so a
            // fade never begins from off.
            if (referenceBallast.IsSimulatorDevice || (currentLuminance <= 0)) { return; }

            // assign the current reference device for this group => important for the task dispatcher
            if (GroupManager.ProcessingReferenceDevices.ContainsKey(GroupId))
            {
                // Only a different ballast replaces the existing entry.
                if (GroupManager.ProcessingReferenceDevices[GroupId].DeviceId != ReferenceBallastId)
                {
                    GroupManager.ProcessingReferenceDevices[GroupId] = referenceBallast;
                }
            }
            else
            {
                GroupManager.ProcessingReferenceDevices.Add(GroupId, referenceBallast);
            }

            virtualGroup.CurrentGroupJob = DaliVirtualGroup.GroupJob.Fading;
            // The direction setter also saves the outgoing direction into LastFadeDirection unless
            // that direction is None.
            virtualGroup.CurrentFadeDirection = GetNextFadeDirection(currentLuminance, minLuminance, maxLuminance, virtualGroup.LastFadeDirection, DirectionInitType);
            // With the group's daylight id at 1, a ramp command is accepted only if it carries id
            // 1.
            virtualGroup.DaylightHarvestingId = 1;
            virtualGroup.NextGroupJobInMicros = HighResolutionCounter.Microseconds;
            virtualGroup.ReferenceBallastId = ReferenceBallastId;
        }

        /// <summary>
        /// ByReachingLimit fades down at or above max and up at or below min, and otherwise keeps
        /// the last direction; with min 1, max 100 and last FadeUp, 100 gives FadeDown and 40 gives
        /// FadeUp. ByLastFadeDirection alternates, and a None history picks down at max and up
        /// below it.
        /// </summary>
        static DaliVirtualGroup.FadeDirection GetNextFadeDirection(double currentLuminance, double minLuminance, double maxLuminance, DaliVirtualGroup.FadeDirection lastFadeDirection, FadeDirectionInitType directionInitType)
        {
            var nextFadeDirection = DaliVirtualGroup.FadeDirection.None;
            switch (directionInitType)
            {
                case ByReachingLimit:
                    if (currentLuminance >= maxLuminance) { nextFadeDirection = DaliVirtualGroup.FadeDirection.FadeDown; }
                    else
                    if (currentLuminance <= minLuminance) { nextFadeDirection = DaliVirtualGroup.FadeDirection.FadeUp; }
                    else
                    { nextFadeDirection = lastFadeDirection; }
                    break;
                case ByLastFadeDirection:
                    switch (lastFadeDirection)
                    {
                        // None can occur for a group built by the parameterless constructor, which
                        // leaves the last direction at its default.
                        case DaliVirtualGroup.FadeDirection.None:
                            nextFadeDirection = currentLuminance >= maxLuminance ? DaliVirtualGroup.FadeDirection.FadeDown : DaliVirtualGroup.FadeDirection.FadeUp;
                            break;
                        case DaliVirtualGroup.FadeDirection.FadeDown:
                            nextFadeDirection = DaliVirtualGroup.FadeDirection.FadeUp;
                            break;
                        case DaliVirtualGroup.FadeDirection.FadeUp:
                            nextFadeDirection = DaliVirtualGroup.FadeDirection.FadeDown;
                            break;
                    }
                    break;
            }

            return nextFadeDirection;
        }

        public enum FadeDirectionInitType
        {
            ByReachingLimit,
            ByLastFadeDirection
        }
    }
}
