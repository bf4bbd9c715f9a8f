/*
 * Models an occupancy sensor input instance that has hold, report and deadtime timer properties
 * and a catching flag. The constructor fixes the resolution at 2 and sets the event filter to 0x03
 * within the range 0..31. Set commands copy the parent device's DTR0 into a timer, CatchMovement
 * sets the flag from DTR0, and the query commands answer through the shared response frame unless
 * a collision is reported. CancelHoldTimer is accepted here with no effect, while Restart and all
 * unlisted commands go to the base instance.
 */
using Torverex.Dali.Annotations;
using Torverex.Dali.Engine.Commands;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Instances {
    internal class InpRealOccupancySensorInstance : InpRealInstance {
        /// <summary>
        /// Changed only by CatchMovement and reported by QueryCatching; it starts false and is not
        /// reset anywhere in this class.
        /// </summary>
        private bool _catching;

        public InpRealOccupancySensorInstance(byte instanceNo, [NotNull] DaliRealStdInput parentDevice,
            DaliDeviceType deviceType)
            : base(instanceNo, DaliInput.InstanceType_Occupancy, parentDevice, deviceType) {
            _catching = false;

            // Each timer property is created in WaitForConfirmation state with the lowest update
            // priority, marked as required and bound to this instance number.
            PropObjHoldTimer = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstanceOsHoldTimer,
                DaliBaseProperty.ValueState.WaitForConfirmation, DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstanceOsHoldTimer,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceOsHoldTimer, 0, 0, byte.MaxValue,
                DaliBaseProperty.UpdatePriority.Lowest, required: true, instanceNo: InstanceNo);

            PropObjReportTimer = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstanceOsReportTimer,
                DaliBaseProperty.ValueState.WaitForConfirmation, DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstanceOsReportTimer,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceOsReportTimer, 0, 0, byte.MaxValue,
                DaliBaseProperty.UpdatePriority.Lowest, required: true, instanceNo: InstanceNo);

            PropObjDeadtimeTimer = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstanceOsDeadtimeTimer,
                DaliBaseProperty.ValueState.WaitForConfirmation, DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstanceOsDeadtimeTimer,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceOsDeadtimeTimer, 0, 0, byte.MaxValue,
                DaliBaseProperty.UpdatePriority.Lowest, required: true, instanceNo: InstanceNo);

            // Minimum and maximum are both 2, so the resolution can only ever be 2. Its state is
            // Initial, unlike the other properties, which wait for confirmation.
            PropObjResolution.SetMinMax(2, 2);
            PropObjResolution.Value = 2;
            PropObjResolution.State = DaliBaseProperty.ValueState.Initial;

            // The event filter allows 0..31 and starts at 0x03, with the two lowest bits set.
            PropObjEventFilter.SetMinMax(0, 31);
            PropObjEventFilter.Value = 0x03;

            PropObjEventFilter.State = DaliBaseProperty.ValueState.WaitForConfirmation;
        }

        public DaliByteProperty PropObjHoldTimer { get; protected set; }
        public DaliByteProperty PropObjReportTimer { get; protected set; }
        public DaliByteProperty PropObjDeadtimeTimer { get; protected set; }

        internal override void ExecuteInterpretationGenericCommand(DaliCommandInterpretation interpretation, DaliRealDevices devices, ref bool continueExecution) {
            switch ((DaliCommand.DaliInpOccupancySensorCommandType)interpretation.Command) {
                case DaliCommand.DaliInpOccupancySensorCommandType.CatchMovement:
                    // Any nonzero DTR0 turns catching on; for example, DTR0 5 gives true and 0
                    // gives false.
                    _catching = _parentDevice.PropObjDtr0.Value != 0;
                    break;

                case DaliCommand.DaliInpOccupancySensorCommandType.SetHoldTimerByDtr0:
                    PropObjHoldTimer.Value = _parentDevice.PropObjDtr0.Value;
                    break;

                case DaliCommand.DaliInpOccupancySensorCommandType.SetReportTimerByDtr0:
                    PropObjReportTimer.Value = _parentDevice.PropObjDtr0.Value;
                    break;

                case DaliCommand.DaliInpOccupancySensorCommandType.SetDeadtimeTimerByDtr0:
                    PropObjDeadtimeTimer.Value = _parentDevice.PropObjDtr0.Value;
                    break;

                case DaliCommand.DaliInpOccupancySensorCommandType.QueryDeadtimeTimer:
                    // A response is built only when the collision check reports no clash with the
                    // frame already held in devices.SendResponseFrame. The answer is an 8-bit
                    // frame that carries the timer value and is stamped with the current tick
                    // count.
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref continueExecution)) {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(PropObjDeadtimeTimer.Value,
                            0, 0, 8, DaliCommandFrame.GetTickCount());
                    }
                    break;

                case DaliCommand.DaliInpOccupancySensorCommandType.QueryHoldTimer:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref continueExecution)) {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(PropObjHoldTimer.Value,
                            0, 0, 8, DaliCommandFrame.GetTickCount());
                    }
                    break;

                case DaliCommand.DaliInpOccupancySensorCommandType.QueryReportTimer:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref continueExecution)) {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(PropObjReportTimer.Value,
                            0, 0, 8, DaliCommandFrame.GetTickCount());
                    }
                    break;

                case DaliCommand.DaliInpOccupancySensorCommandType.QueryCatching:
                    // Answers 1 while catching and 0 otherwise, through the same collision-checked
                    // response path.
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref continueExecution)) {
                        devices.SendResponseFrame =
                            DaliCommandFrame.CreateBusReflectionFrame(
                                (byte)(_catching ? 1 : 0), 0, 0, 8, DaliCommandFrame.GetTickCount());
                    }
                    break;

                // Handled here so that it does not fall through to the base instance; nothing
                // changes.
                case DaliCommand.DaliInpOccupancySensorCommandType.CancelHoldTimer:
                    break;

                // Restart and every unlisted command are handled by the base instance.
                default:
                case DaliCommand.DaliInpOccupancySensorCommandType.Restart:
                    base.ExecuteInterpretationGenericCommand(interpretation, devices, ref continueExecution);
                    break;
            }
        }
    }
}
