/*
 * Push-button input controller that creates eight timer properties under the push-button prefix
 * and keeps each timer in step with a matching target value held at twenty times its scale.
 * Property events reach O after the base handling has run. A change to a target, or a change event
 * on a minimum, recomputes the timer and writes the target back rounded to that scale. D turns the
 * low 16 bits of the transition status into a sensor output byte.
 */
using System;
using Torverex.Dali;
using Torverex.Dali.Annotations;
using Torverex.Devices.Contracts.Internal.Dali.Engine;


namespace A
{
	internal sealed class SG : KG
		
	{
		
		
		/// <summary>
		/// The base receives 1 as the input count, unlike OG, which takes the count as a parameter.
		/// </summary>
		public SG(byte id, [NotNull] WI engine, DaliDeviceType deviceType)
			: base(id, 1, engine, deviceType)
		{
			
			PropObjShortTimerMin = new DX(Properties, PropertyCategoryInputInstancePushButtonPrefix + DaliDevicePropertyIds.PropIdInpInstancePbShortTimerMin, LH.QH.M, UX.EX.None, UX.EX.InpGetInstancePbShortTimerMin, 20, 10, 255, LH.XH.M, 0u, true, ww, null);
			PropObjDoubleTimerMin = new DX(Properties, PropertyCategoryInputInstancePushButtonPrefix + DaliDevicePropertyIds.PropIdInpInstancePbDoubleTimerMin, LH.QH.M, UX.EX.None, UX.EX.InpGetInstancePbDoubleTimerMin, 10, 10, 100, LH.XH.M, 0u, true, ww, null);
			PropObjShortTimer = new DX(Properties, PropertyCategoryInputInstancePushButtonPrefix + DaliDevicePropertyIds.PropIdInpInstancePbShortTimer, LH.QH.M, UX.EX.InpSetInstancePbShortTimer, UX.EX.InpGetInstancePbShortTimer, 0, 0, 255, LH.XH.M, 0u, true, ww, null);
			PropObjDoubleTimer = new DX(Properties, PropertyCategoryInputInstancePushButtonPrefix + DaliDevicePropertyIds.PropIdInpInstancePbDoubleTimer, LH.QH.M, UX.EX.InpSetInstancePbDoubleTimer, UX.EX.InpGetInstancePbDoubleTimer, 0, 0, 255, LH.XH.M, 0u, true, ww, null);
			// The two target properties are ZW rather than DX, have no set or get commands, and
			// allow far wider values (5100 and 2000) than the byte-sized timers.
			PropObjShortTimerTarget = new ZW(Properties, PropertyCategoryInputInstancePushButtonPrefix + DaliDevicePropertyIds.PropIdInpInstancePbShortTimerTarget, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, 5100, LH.XH.K, 0u, true, ww, null);
			PropObjDoubleTimerTarget = new ZW(Properties, PropertyCategoryInputInstancePushButtonPrefix + DaliDevicePropertyIds.PropIdInpInstancePbDoubleTimerTarget, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, 2000, LH.XH.K, 0u, true, ww, null);
			PropObjRepeatTimer = new DX(Properties, PropertyCategoryInputInstancePushButtonPrefix + DaliDevicePropertyIds.PropIdInpInstancePbRepeatTimer, LH.QH.M, UX.EX.InpSetInstancePbRepeatTimer, UX.EX.InpGetInstancePbRepeatTimer, 0, 0, 255, LH.XH.M, 0u, true, ww, null);
			PropObjStuckTimer = new DX(Properties, PropertyCategoryInputInstancePushButtonPrefix + DaliDevicePropertyIds.PropIdInpInstancePbStuckTimer, LH.QH.M, UX.EX.InpSetInstancePbStuckTimer, UX.EX.InpGetInstancePbStuckTimer, 0, 0, 255, LH.XH.M, 0u, true, ww, null);
		}
		#region Properties
		
		public DX PropObjShortTimerMin { get; protected set; }

		
		public DX PropObjDoubleTimerMin { get; protected set; }

		
		public DX PropObjShortTimer { get; protected set; }

		
		public DX PropObjDoubleTimer { get; protected set; }

		
		public ZW PropObjShortTimerTarget { get; protected set; }

		
		public ZW PropObjDoubleTimerTarget { get; protected set; }

		
		public DX PropObjRepeatTimer { get; protected set; }

		
		public DX PropObjStuckTimer { get; protected set; }
		#endregion		
		#region Concretes Method
		
		public override void O(DaliDevicePropertyEventArgs e)

		{
			
			base.O(e);
			
			
			// Target events are handled for every event type and set the timer at once, so they
			// are checked before the Change-only filter below.
			if (e.PropertyId == PropObjShortTimerTarget.Id)
			{
				UpdateShortTimer(true);
				return;
			}
			
			if (e.PropertyId == PropObjDoubleTimerTarget.Id)
			{
				UpdateDoubleTimer(true);
				return;
			}

			
			if (e.EventType != DaliDevicePropertyEventArgs.PropertyEventType.Change)
				return;
			
			// A minimum change only rescales the target; the timer itself is not set immediately.
			if (e.PropertyId == PropObjShortTimerMin.Id)
			{
				UpdateShortTimer(false);
				return;
			}
			
			if (e.PropertyId == PropObjDoubleTimerMin.Id)
				UpdateDoubleTimer(false);

		}
		
		public override void D(ref byte outputValue1, ref byte outputValue2, ref byte outputValueSensor, ref byte transitionNumberSensor)
		{
			bool sensorActive, longPress, sensorWorking, veryLongPress, transitionStuckPress, transitionStuckPressOld, transitionDoubleClick, transitionTimeout, transitionTimeoutOrStuck;
			
			
			
			// Only the low 16 bits of _transNumberStatus are decoded.
			DaliGeneric.GetInputPushButtonEventValues((ushort) (65535u & _transNumberStatus), out sensorActive, out longPress, out sensorWorking, out veryLongPress, out transitionStuckPress, out transitionStuckPressOld, out transitionDoubleClick, out transitionTimeout, out transitionTimeoutOrStuck);
			
			// This method writes only outputValueSensor and leaves the other three ref values as
			// the caller passed them.
			outputValueSensor = (byte) ((longPress || transitionStuckPress || transitionTimeoutOrStuck) ? 255 : 0);
			
		}
		#endregion
		#region Private Method
		
		private void UpdateShortTimer(bool setOutputValueImmediately)
		{
			
			double min = PropObjShortTimerMin.Value;
			
			// The target is raised to at least twenty times the minimum: with min 10, a target of
			// 300 gives min 15 and stays 300, while a target of 150 keeps min 10 and is rewritten
			// as 200.
			if (min * 20 < PropObjShortTimerTarget.Value)
				min = PropObjShortTimerTarget.Value / 20;
			
			if (setOutputValueImmediately)
				PropObjShortTimer.Option(Convert.ToByte(DaliGeneric.Limit(0, 255, min)), LH.QH.D);
			PropObjShortTimerTarget.Option((uint) (min * 20), LH.QH.S);
		}
		
		private void UpdateDoubleTimer(bool setOutputValueImmediately)
		{
			
			// Unlike the short timer, PropObjDoubleTimerMin is not read here, so a target of 400
			// gives 20 and writes 400 back.
			double min = PropObjDoubleTimerTarget.Value / 20;
			if (setOutputValueImmediately)
				PropObjDoubleTimer.Option(Convert.ToByte(DaliGeneric.Limit(0, 100, min)), LH.QH.D);
			PropObjDoubleTimerTarget.Option((uint) (min * 20), LH.QH.S);
		}
		#endregion
	}
}
