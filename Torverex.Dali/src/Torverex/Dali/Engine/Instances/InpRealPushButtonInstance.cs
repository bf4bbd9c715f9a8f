/*
 * Models a push-button input instance of a DALI input device. The constructor registers its timer
 * settings as device properties. The command interpreter answers set and query commands from those
 * properties and from the parent device's DTR0. OnPropertyChanged keeps the two timer targets at
 * 20 times their timer bytes: a changed target rewrites its timer, while a confirmed minimum only
 * re-derives the target. Commands not handled here fall through to InpRealInstance.
 */
using System;
using Torverex.Dali.Annotations;
using Torverex.Dali.Engine.Commands;
using Torverex.Dali.Factory;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Extensions;

namespace Torverex.Dali.Engine.Instances
{
	// ReSharper disable once InconsistentNaming
	internal class InpRealPushButtonInstance : InpRealInstance
	{
		/// <summary>
		/// Passes instance type 0x01 to the base. The two minimum timers have no set-command
		/// sequence, so they are only read from the device. The two targets have neither sequence
		/// and no update priority, so they are not tied to bus commands and are derived only in
		/// UpdateShortTimerTarget and UpdateDoubleTimerTarget.
		/// </summary>
		public InpRealPushButtonInstance(byte instanceNo, [NotNull] DaliRealStdInput parentDevice, DaliDeviceType deviceType)
			: base(instanceNo, 0x01, parentDevice, deviceType)
		{
			//---------------------------------------------------------------------
			// values
			//---------------------------------------------------------------------

			// short timer minimum
			PropObjShortTimerMin = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstancePbShortTimerMin,
				DaliBaseProperty.ValueState.WaitForConfirmation, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
				DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstancePbShortTimerMin,
				20, 10, 255, priority: DaliBaseProperty.UpdatePriority.Lowest, instanceNumber: InstanceNo);

			// double timer minimum
			PropObjDoubleTimerMin = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstancePbDoubleTimerMin,
				DaliBaseProperty.ValueState.WaitForConfirmation, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
				DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstancePbDoubleTimerMin,
				10, 10, 100, priority: DaliBaseProperty.UpdatePriority.Lowest, instanceNumber: InstanceNo);

			// short timer
			PropObjShortTimer = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstancePbShortTimer,
				DaliBaseProperty.ValueState.WaitForConfirmation,
				DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstancePbShortTimer,
				DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstancePbShortTimer,
				0, 0, 255, priority: DaliBaseProperty.UpdatePriority.Lowest, instanceNumber: InstanceNo);

			// double timer
			PropObjDoubleTimer = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstancePbDoubleTimer,
				DaliBaseProperty.ValueState.WaitForConfirmation,
				DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstancePbDoubleTimer,
				DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstancePbDoubleTimer,
				0, 0, 255, priority: DaliBaseProperty.UpdatePriority.Lowest, instanceNumber: InstanceNo);

			// short timer target
			PropObjShortTimerTarget = new DaliUIntProperty(Properties, DaliDevicePropertyIds.PropIdInpInstancePbShortTimerTarget,
				DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
				0, 0, 5100u, priority: DaliBaseProperty.UpdatePriority.None, instanceNumber: InstanceNo);

			// double timer target
			PropObjDoubleTimerTarget = new DaliUIntProperty(Properties, DaliDevicePropertyIds.PropIdInpInstancePbDoubleTimerTarget,
				DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
				0, 0, 2000u, priority: DaliBaseProperty.UpdatePriority.None, instanceNumber: InstanceNo);

			// repeat timer
			PropObjRepeatTimer = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstancePbRepeatTimer,
				DaliBaseProperty.ValueState.WaitForConfirmation,
				DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstancePbRepeatTimer,
				DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstancePbRepeatTimer,
				0, 0, 255, priority: DaliBaseProperty.UpdatePriority.Lowest, instanceNumber: InstanceNo);

			// stuck timer
			PropObjStuckTimer = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstancePbStuckTimer,
				DaliBaseProperty.ValueState.WaitForConfirmation,
				DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstancePbStuckTimer,
				DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstancePbStuckTimer,
				0, 0, 255, priority: DaliBaseProperty.UpdatePriority.Lowest, instanceNumber: InstanceNo);

			// resolution
			PropObjResolution.SetMinMax(1, 1);
			// Resolution is fixed at exactly 1: its range is narrowed to 1..1, the value is set,
			// and the state is marked Initial rather than waiting for confirmation.
			PropObjResolution.Value = 1;
			PropObjResolution.State = DaliBaseProperty.ValueState.Initial;
		}

		/// <summary>
		/// The short-timer minimum read from the device; UpdateShortTimerTarget uses it as the
		/// lower bound, so no target goes below this value × 20.
		/// </summary>
		public DaliByteProperty PropObjShortTimerMin { get; protected set; }

		public DaliByteProperty PropObjDoubleTimerMin { get; protected set; }

		public DaliByteProperty PropObjShortTimer { get; protected set; }

		public DaliByteProperty PropObjDoubleTimer { get; protected set; }

		/// <summary>
		/// Kept at 20 times the short timer byte, so its 5100 upper bound equals 255 × 20.
		/// </summary>
		public DaliUIntProperty PropObjShortTimerTarget { get; protected set; }

		/// <summary>
		/// Kept at 20 times the double timer byte; its 2000 upper bound equals 100 × 20, which
		/// matches the 0..100 clamp in UpdateDoubleTimerTarget.
		/// </summary>
		public DaliUIntProperty PropObjDoubleTimerTarget { get; protected set; }

		public DaliByteProperty PropObjRepeatTimer { get; protected set; }

		public DaliByteProperty PropObjStuckTimer { get; protected set; }

		/// <summary>
		/// Base handling runs first. Target changes of any event type rewrite the matching timer.
		/// Minimum changes count only when they arrive as a Confirmation, and then only the target
		/// is re-derived.
		/// </summary>
		public override void OnPropertyChanged(DaliDevicePropertyEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (e.PropertyId == PropObjShortTimerTarget.Id)
			{
				// PropObjShortTimerTarget changed -> update PropObjShortTimer accordingly
				UpdateShortTimerTarget(true);
			}
			else if (e.PropertyId == PropObjDoubleTimerTarget.Id)
			{
				// PropObjDoubleTimerTarget changed -> update PropObjDoubleTimer accordingly
				UpdateDoubleTimerTarget(true);
			}
			else if (e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.Confirmation)
			{
				// property was updated as response from an interpretation, ignore else

				if (e.PropertyId == PropObjShortTimerMin.Id)
				{
					// PropObjShortTimerMin changed -> update PropObjShortTimerTarget
					UpdateShortTimerTarget(false);
				}
				else if (e.PropertyId == PropObjDoubleTimerMin.Id)
				{
					// PropObjDoubleTimerMin changed -> update PropObjDoubleTimerTarget
					UpdateDoubleTimerTarget(false);
				}
			}
		}

		/// <summary>
		/// Decodes the status byte into push-button event flags and drives only the green channel;
		/// a, r and b are left as the caller passed them.
		/// </summary>
		public override void OnUpdateValueVisualization(ref byte a, ref byte r, ref byte g, ref byte b)
		{
			// status visualization
			DaliGeneric.GetInputPushButtonEventValues(PropObjStatus.Value,
				out var eInactive, out var eActive, out var eRelease, out var ePress, out var eHold, out var eChanged,
				out var eShortTimer, out var eDoubleTimer, out var eStuckTimer);

			// set green if the button is active, held or stuck, else, keep it at 0
			g = (byte)((eActive || eHold || eStuckTimer) ? 255 : 0);
		}

		/// <summary>
		/// Set commands copy the parent device's DTR0 into the matching timer. Queries answer with
		/// the timer byte as an 8-bit reflection frame. Any other command goes to the base class.
		/// </summary>
		internal override void ExecuteInterpretationGenericCommand(DaliCommandInterpretation interpretation, DaliRealDevices devices, ref bool continueExecution)
		{
			switch ((DaliCommand.DaliInpPushButtonCommandType)interpretation.Command)
			{
				// Set Timer Commands -----------------------------------------------------------------------------------

				case DaliCommand.DaliInpPushButtonCommandType.SetShortTimerByDtr0:
					// Assigned directly through Value, without the Modified state that the update
					// methods pass to SetValue.
					PropObjShortTimer.Value = _parentDevice.PropObjDtr0.Value;
					break;
				case DaliCommand.DaliInpPushButtonCommandType.SetDoubleTimerByDtr0:
					PropObjDoubleTimer.Value = _parentDevice.PropObjDtr0.Value;
					break;
				case DaliCommand.DaliInpPushButtonCommandType.SetRepeatTimerByDtr0:
					PropObjRepeatTimer.Value = _parentDevice.PropObjDtr0.Value;
					break;
				case DaliCommand.DaliInpPushButtonCommandType.SetStuckTimerByDtr0:
					PropObjStuckTimer.Value = _parentDevice.PropObjDtr0.Value;
					break;

				// Query Timer Commands ---------------------------------------------------------------------------------

				case DaliCommand.DaliInpPushButtonCommandType.QueryShortTimer:
					// Each query follows this pattern. The current SendResponseFrame is checked
					// with CheckResponseFrameForCollision, which can also change continueExecution
					// through its ref parameter. Only when it returns false is the frame replaced
					// with this instance's value.
					if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref continueExecution))
					{
						devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							PropObjShortTimer.Value, 0, 0, DaliCommand.DaliFrameByteLength8Bit, DaliCommandFrame.GetTickCount());
					}
					break;
				case DaliCommand.DaliInpPushButtonCommandType.QueryShortTimerMin:
					if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref continueExecution))
					{
						devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							PropObjShortTimerMin.Value, 0, 0, DaliCommand.DaliFrameByteLength8Bit, DaliCommandFrame.GetTickCount());
					}
					break;
				case DaliCommand.DaliInpPushButtonCommandType.QueryDoubleTimer:
					if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref continueExecution))
					{
						devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							PropObjDoubleTimer.Value, 0, 0, DaliCommand.DaliFrameByteLength8Bit, DaliCommandFrame.GetTickCount());
					}
					break;
				case DaliCommand.DaliInpPushButtonCommandType.QueryDoubleTimerMin:
					if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref continueExecution))
					{
						devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							PropObjDoubleTimerMin.Value, 0, 0, DaliCommand.DaliFrameByteLength8Bit, DaliCommandFrame.GetTickCount());
					}
					break;
				case DaliCommand.DaliInpPushButtonCommandType.QueryRepeatTimer:
					if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref continueExecution))
					{
						devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							PropObjRepeatTimer.Value, 0, 0, DaliCommand.DaliFrameByteLength8Bit, DaliCommandFrame.GetTickCount());
					}
					break;
				case DaliCommand.DaliInpPushButtonCommandType.QueryStuckTimer:
					if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref continueExecution))
					{
						devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							PropObjStuckTimer.Value, 0, 0, DaliCommand.DaliFrameByteLength8Bit, DaliCommandFrame.GetTickCount());
					}
					break;
				default:
					base.ExecuteInterpretationGenericCommand(interpretation, devices, ref continueExecution);
					break;
			}
		}

		/// <summary>
		/// Derives the short timer byte from the target, with the minimum as the floor. Example
		/// with a minimum of 20 (floor 400): target 1010 is above 400, so value = 1010 / 20 = 50 by
		/// integer division; the timer becomes 50 if requested and the target is rewritten to 1000.
		/// Target 300 is not above 400, so value stays 20 and the target becomes 400.
		/// </summary>
		private void UpdateShortTimerTarget(bool setShortTimer)
		{
			double value = PropObjShortTimerMin.Value;
			if (PropObjShortTimerTarget.Value > value * 20d)
				value = PropObjShortTimerTarget.Value / 20u;

			// Only a target change writes the timer; after a minimum confirmation the timer byte
			// is left as the device reported it.
			if (setShortTimer)
			{
				// Limit clamps to the byte range first, because Convert.ToByte throws an
				// OverflowException outside 0..255.
				PropObjShortTimer.SetValue(Convert.ToByte(DaliGeneric.Limit(0d, 255d, value)),
					DaliBaseProperty.ValueState.Modified);
			}
			// The target is always rewritten as value × 20 and marked Confirmed, which snaps it to
			// a multiple of 20.
			PropObjShortTimerTarget.SetValue((uint)(value * 20d), DaliBaseProperty.ValueState.Confirmed);
		}

		/// <summary>
		/// Works like the short-timer version but without a minimum floor: DoubleTimerMin is not
		/// read, so a minimum confirmation only re-snaps the target. Example: target 1234 gives
		/// 1234 / 20 = 61, so the timer becomes 61 and the target 1220.
		/// </summary>
		private void UpdateDoubleTimerTarget(bool setDoubleTimer)
		{
			double value = PropObjDoubleTimerTarget.Value / 20u;

			if (setDoubleTimer)
			{
				// Clamped to 0..100, the same ceiling as the double-timer target's 2000 / 20.
				PropObjDoubleTimer.SetValue(Convert.ToByte(DaliGeneric.Limit(0d, 100d, value)),
					DaliBaseProperty.ValueState.Modified);
			}
			PropObjDoubleTimerTarget.SetValue((uint)(value * 20d), DaliBaseProperty.ValueState.Confirmed);
		}
	}
}
