/*
 * Starts an emulated ramp for a group. After validating the group, member device and reference
 * ballast, it records the ballast as the group's processing reference device. It then writes the
 * start time, end time, start and target levels and signed gradient into the virtual group,
 * marking its job as Ramping and due now.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Dali.Engine;
using static Torverex.Base.Utils.TimeUtils;

namespace Torverex.Dali.Groups
{
    internal class DaliRampToTargetLevelGroupCommand : DaliGroupManagerCommand
    {
        internal readonly Guid ReferenceBallastId;
        internal readonly double RampGradient;
        internal readonly byte TargetLevel;
        internal readonly uint DaylightHarvestingId;

        public DaliRampToTargetLevelGroupCommand(DaliGroupManager groupManager, Guid groupId, Guid referenceBallastId, byte targetLevel, double rampGradient, uint daylightHarvestingId)
            : base(groupManager, groupId, "RampToTargetLevel")
        {
            ReferenceBallastId = referenceBallastId;
            TargetLevel = targetLevel;
            RampGradient = rampGradient;
            DaylightHarvestingId = daylightHarvestingId;
        }

        internal override void Execute()
        {
            if (!CheckVirtualGroupVirtualReferencedBallastArcValue(out var errorText, out var logLevel, GroupId, ReferenceBallastId, out var virtualGroup, out var virtualDevice, out var referenceBallast))
            {
                LogTextMessage(errorText, logLevel);
                // A failed check is only logged when all three objects were still resolved;
                // execution then continues with them.
                if (referenceBallast == null || virtualGroup == null || virtualDevice == null) { return; }
            }

            // prevent that group is blocked by daylight
            if ((virtualGroup.DaylightHarvestingId == 0) || (virtualGroup.DaylightHarvestingId != DaylightHarvestingId)) { return; }

            // do not emulate fade on a simulator ballast
            if (referenceBallast.IsSimulatorDevice) { return; }

            // assign the current reference device for this group => important for the task dispatcher
            if (GroupManager.ProcessingReferenceDevices.ContainsKey(GroupId))
            {
                // The entry is replaced only when a different ballast leads the group.
                if (GroupManager.ProcessingReferenceDevices[GroupId].DeviceId != ReferenceBallastId)
                {
                    GroupManager.ProcessingReferenceDevices[GroupId] = referenceBallast;
                }
            }
            else
            {
                GroupManager.ProcessingReferenceDevices.Add(GroupId, referenceBallast);
            }

            // setup the virtual group for the fader/ramp execution
            virtualGroup.CurrentGroupJob = DaliVirtualGroup.GroupJob.Ramping;
            virtualGroup.RampStartTimeInMicros = HighResolutionCounter.Microseconds;

            // Setting the next job time to the start time makes the ramp due immediately.
            virtualGroup.NextGroupJobInMicros = virtualGroup.RampStartTimeInMicros;

            virtualGroup.ReferenceBallastId = ReferenceBallastId;

            var curve = referenceBallast.CurrentDimmingCurve;
            // Duration is the percent distance on the ballast's dimming curve divided by the
            // gradient in percent per second: from 20 % to 80 % at gradient 10 gives 6 s. The cast
            // to long truncates fractional seconds.
            var timeSpan = Math.Abs(DaliGeneric.ConvertArcByteToPercent(curve, TargetLevel) - DaliGeneric.ConvertArcByteToPercent(curve, referenceBallast.VarCurrentLevel));
            virtualGroup.RampTargetTimeInMicros = AddSecondsToMicros(virtualGroup.RampStartTimeInMicros, (long)(timeSpan / RampGradient));
            
            virtualGroup.StartLightLevel = referenceBallast.VarCurrentLevel;
            virtualGroup.RampingTargetLightLevel = TargetLevel;
            // The stored gradient is negative when the ramp goes down or the levels are equal; for
            // example, start 200, target 100 and gradient 10 give -10.
            virtualGroup.RampGradient = virtualGroup.StartLightLevel < virtualGroup.RampingTargetLightLevel ? RampGradient : RampGradient * -1;

            virtualGroup.CurrentRampValue = 0xFF;
        }
    }
}
