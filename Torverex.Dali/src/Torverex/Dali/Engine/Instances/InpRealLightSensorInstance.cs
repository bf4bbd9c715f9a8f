/*
 * Models a light sensor input instance with four byte properties (hysteresis, hysteresis minimum,
 * report timer and deadtime timer), each tied to its own set and get command sequences. Incoming
 * bus commands of the light sensor type either copy the parent device's DTR0 into one of these
 * properties or answer a query with the property value. A query answer is placed into the shared
 * response frame only when no collision is reported for it. Restart and all unlisted commands go
 * to the base instance, and the visualization shows the measured value as a shade of gray.
 */
using System;
using Torverex.Dali.Annotations;
using Torverex.Dali.Engine.Commands;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Instances {
    internal class InpRealLightSensorInstance : InpRealInstance {
        /// <summary>
        /// The base always receives InstanceType_LightSensor, whatever deviceType is passed.
        /// </summary>
        public InpRealLightSensorInstance(byte instanceNo, [NotNull] DaliRealStdInput parentDevice,
            DaliDeviceType deviceType)
            : base(instanceNo, DaliInput.InstanceType_LightSensor, parentDevice, deviceType) {
            // Each of the four properties is created in WaitForConfirmation state with the lowest
            // update priority, marked as required and bound to this instance number.
            PropObjHysteresis = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstanceLsHysteresis,
                DaliBaseProperty.ValueState.WaitForConfirmation, DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstanceLsHysteresis,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceLsHysteresis, 0, 0, byte.MaxValue,
                DaliBaseProperty.UpdatePriority.Lowest, required: true, instanceNo: InstanceNo);

            PropObjHysteresisMin = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstanceLsHysteresisMin,
                DaliBaseProperty.ValueState.WaitForConfirmation, DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstanceLsHysteresisMin,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceLsHysteresisMin, 0, 0, byte.MaxValue,
                DaliBaseProperty.UpdatePriority.Lowest, required: true, instanceNo: InstanceNo);

            PropObjReportTimer = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstanceLsReportTimer,
                DaliBaseProperty.ValueState.WaitForConfirmation, DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstanceLsReportTimer,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceLsReportTimer, 0, 0, byte.MaxValue,
                DaliBaseProperty.UpdatePriority.Lowest, required: true, instanceNo: InstanceNo);

            PropObjDeadtimeTimer = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstanceLsDeadtimeTimer,
                DaliBaseProperty.ValueState.WaitForConfirmation, DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstanceLsDeadtimeTimer,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceLsDeadtimeTimer, 0, 0, byte.MaxValue,
                DaliBaseProperty.UpdatePriority.Lowest, required: true, instanceNo: InstanceNo);

            // The range is narrowed to 0..1 before the value is set, so the value 0 lies inside
            // it; the state is then marked WaitForConfirmation.
            PropObjEventFilter.SetMinMax(0, 1);
            PropObjEventFilter.Value = 0x00;
            PropObjEventFilter.State = DaliBaseProperty.ValueState.WaitForConfirmation;
        }

        public DaliByteProperty PropObjHysteresis { get; protected set; }
        public DaliByteProperty PropObjHysteresisMin { get; protected set; }
        public DaliByteProperty PropObjReportTimer { get; protected set; }
        public DaliByteProperty PropObjDeadtimeTimer { get; protected set; }

        /// <summary>
        /// Gray level is k * 255 / _valueMax clamped to 0..255 and written to r, g and b, while a
        /// is left unchanged. When _valueMax is 0 the result is 0 (black), and a k at half of
        /// _valueMax gives a mid gray near 128.
        /// </summary>
        public override void OnUpdateValueVisualization(ref byte a, ref byte r, ref byte g, ref byte b) {
            byte color = Convert.ToByte(DaliGeneric.Limit(0.0, 255.0, _valueMax > 0 ? k * 255 / _valueMax : 0));
            r = color;
            g = color;
            b = color;
        }

        internal override void ExecuteInterpretationGenericCommand(DaliCommandInterpretation interpretation, DaliRealDevices devices, ref bool continueExecution) {
            // The generic command code is read as a light sensor command; codes that are not
            // listed fall to the default branch.
            switch ((DaliCommand.DaliInpLightSensorCommandType)interpretation.Command) {
                // The set commands take their value from the parent device's DTR0, which earlier
                // bus traffic must already have loaded.
                case DaliCommand.DaliInpLightSensorCommandType.SetReportTimerByDtr0:
                    PropObjReportTimer.Value = _parentDevice.PropObjDtr0.Value;
                    break;

                case DaliCommand.DaliInpLightSensorCommandType.SetHysteresisByDtr0:
                    PropObjHysteresis.Value = _parentDevice.PropObjDtr0.Value;
                    break;

                case DaliCommand.DaliInpLightSensorCommandType.SetDeadtimeTimerByDtr0:
                    PropObjDeadtimeTimer.Value = _parentDevice.PropObjDtr0.Value;
                    break;

                case DaliCommand.DaliInpLightSensorCommandType.SetHysteresisMinByDtr0:
                    PropObjHysteresisMin.Value = _parentDevice.PropObjDtr0.Value;
                    break;

                case DaliCommand.DaliInpLightSensorCommandType.QueryHysteresisMin:
                    // A response is built only when the collision check reports no clash with the
                    // frame already held in devices.SendResponseFrame; the check also receives
                    // continueExecution by reference. The answer is an 8-bit frame that carries
                    // the property value and is stamped with the current tick count.
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref continueExecution)) {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(PropObjHysteresisMin.Value,
                            0, 0, 8, DaliCommandFrame.GetTickCount());
                    }
                    break;

                case DaliCommand.DaliInpLightSensorCommandType.QueryDeadtimeTimer:
                    // Same response path as above, answering with the deadtime timer.
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref continueExecution)) {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(PropObjDeadtimeTimer.Value,
                            0, 0, 8, DaliCommandFrame.GetTickCount());
                    }
                    break;

                case DaliCommand.DaliInpLightSensorCommandType.QueryReportTimer:
                    // Same response path, answering with the report timer.
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref continueExecution)) {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(PropObjReportTimer.Value,
                            0, 0, 8, DaliCommandFrame.GetTickCount());
                    }
                    break;

                case DaliCommand.DaliInpLightSensorCommandType.QueryHysteresis:
                    // Same response path, answering with the hysteresis.
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref continueExecution)) {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(PropObjHysteresis.Value,
                            0, 0, 8, DaliCommandFrame.GetTickCount());
                    }
                    break;

                // Restart and every unlisted command are handled by the base instance.
                default:
                case DaliCommand.DaliInpLightSensorCommandType.Restart:
                    base.ExecuteInterpretationGenericCommand(interpretation, devices, ref continueExecution);
                    break;
            }
        }
    }
}
