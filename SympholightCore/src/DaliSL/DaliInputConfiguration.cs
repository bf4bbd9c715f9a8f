/*
 * Builds the per-instance settings of a DALI input device by writing values into the inherited
 * _properties store, under a key made from an instance prefix plus a property id. Each setter
 * first checks that the instance number is inside the Instances array. The sensor- and
 * button-specific setters also require the entry at that index to be the matching
 * InputInstanceTypes value. When a check fails, the setter returns false and stores nothing. The
 * push-button and occupancy-sensor event-filter helpers pack their flags into a bit mask and store
 * it through SetInstanceEventFilter, so both share that key.
 */
using Torverex.Contracts.Dali;
using Torverex.Dali;

namespace SympholightCore.DaliSL
{
	public class DaliInputConfiguration : DaliDeviceConfiguration, IDaliInputConfiguration
    {
		/// <summary>
		/// Instances is indexed by instance number, so the position of each entry is the instanceNo
		/// that every setter takes.
		/// </summary>
		public DaliInputConfiguration(InputInstanceTypes[] instances) : base(DaliDeviceTypes.Input)
		{
			Instances = instances;
		}

        public InputInstanceTypes[] Instances { get; }

        /// <summary>
        /// Checks only the range of the instance number, not the instance type, so any kind of
        /// instance accepts a poll rate.
        /// </summary>
        public bool SetInstanceValueRefreshRate(byte instanceNo, uint value)
		{
			if(!IsInstanceNoValid(instanceNo)) return false;

			// The clamp keeps value * 1000 inside uint: 4294966 * 1000 = 4,294,966,000, below
			// uint.MaxValue 4,294,967,295, while 4294968 * 1000 would wrap. For example, value 5
			// is stored as 5000.
			if(value > 4294966) value = 4294966;

			string key = DaliDevicePropertyIds.CreatePropIdInpInstancePrefix(instanceNo)
				+ DaliDevicePropertyIds.PropIdInpInstanceValuePollRateInMs;
			_properties[key] = value * 1000;
			return true;
		}
		/// <summary>
		/// Stores a raw mask for any in-range instance whatever its type; the typed filter helpers
		/// below build their masks and then call this method.
		/// </summary>
		public bool SetInstanceEventFilter(byte instanceNo, uint filter)
		{
			if(!IsInstanceNoValid(instanceNo)) return false;

			string key = DaliDevicePropertyIds.CreatePropIdInpInstancePrefix(instanceNo)
				+ DaliDevicePropertyIds.PropIdInpInstanceEventFilter;
			_properties[key] = filter;
			return true;
		}

		/// <summary>
		/// The four light-sensor setters store the byte unchanged and return false unless
		/// instanceNo indexes a LightSensor entry.
		/// </summary>
		public bool SetLightSensorReportTimer(byte instanceNo, byte value)
		{
			if(!IsInstanceValid(instanceNo, InputInstanceTypes.LightSensor)) return false;

			string key = DaliDevicePropertyIds.CreatePropIdInpInstancePrefix(instanceNo)
				+ DaliDevicePropertyIds.PropIdInpInstanceLsReportTimer;
			_properties[key] = value;
			return true;
		}
		public bool SetLightSensorHysteresis(byte instanceNo, byte value)
		{
			if(!IsInstanceValid(instanceNo, InputInstanceTypes.LightSensor)) return false;

			string key = DaliDevicePropertyIds.CreatePropIdInpInstancePrefix(instanceNo)
				+ DaliDevicePropertyIds.PropIdInpInstanceLsHysteresis;
			_properties[key] = value;
			return true;
		}
		public bool SetLightSensorDeadtimeTimer(byte instanceNo, byte value)
		{
			if(!IsInstanceValid(instanceNo, InputInstanceTypes.LightSensor)) return false;

			string key = DaliDevicePropertyIds.CreatePropIdInpInstancePrefix(instanceNo)
				+ DaliDevicePropertyIds.PropIdInpInstanceLsDeadtimeTimer;
			_properties[key] = value;
			return true;
		}
		public bool SetLightSensorHysteresisMin(byte instanceNo, byte value)
		{
			if(!IsInstanceValid(instanceNo, InputInstanceTypes.LightSensor)) return false;

			string key = DaliDevicePropertyIds.CreatePropIdInpInstancePrefix(instanceNo)
				+ DaliDevicePropertyIds.PropIdInpInstanceLsHysteresisMin;
			_properties[key] = value;
			return true;
		}

		/// <summary>
		/// The four push-button timers follow the same pattern, but accept only an index whose
		/// entry is PushButton.
		/// </summary>
		public bool SetPushButtonShortTimer(byte instanceNo, byte value)
		{
			if(!IsInstanceValid(instanceNo, InputInstanceTypes.PushButton)) return false;

			string key = DaliDevicePropertyIds.CreatePropIdInpInstancePrefix(instanceNo)
				+ DaliDevicePropertyIds.PropIdInpInstancePbShortTimer;
			_properties[key] = value;
			return true;
		}
		public bool SetPushButtonDoubleTimer(byte instanceNo, byte value)
		{
			if(!IsInstanceValid(instanceNo, InputInstanceTypes.PushButton)) return false;

			string key = DaliDevicePropertyIds.CreatePropIdInpInstancePrefix(instanceNo)
				+ DaliDevicePropertyIds.PropIdInpInstancePbDoubleTimer;
			_properties[key] = value;
			return true;
		}
		public bool SetPushButtonRepeatTimer(byte instanceNo, byte value)
		{
			if(!IsInstanceValid(instanceNo, InputInstanceTypes.PushButton)) return false;

			string key = DaliDevicePropertyIds.CreatePropIdInpInstancePrefix(instanceNo)
				+ DaliDevicePropertyIds.PropIdInpInstancePbRepeatTimer;
			_properties[key] = value;
			return true;
		}
		public bool SetPushButtonStuckTimer(byte instanceNo, byte value)
		{
			if(!IsInstanceValid(instanceNo, InputInstanceTypes.PushButton)) return false;

			string key = DaliDevicePropertyIds.CreatePropIdInpInstancePrefix(instanceNo)
				+ DaliDevicePropertyIds.PropIdInpInstancePbStuckTimer;
			_properties[key] = value;
			return true;
		}
		/// <summary>
		/// Each flag sets one bit, from 0x01 (released) to 0x80 (stuck or free). For example, only
		/// onShortPress and onDoublePress gives 0x04 | 0x08 = 0x0C, and all false stores 0.
		/// </summary>
		public bool SetPushButtonEventFilter(byte instanceNo, bool onButtonReleased, bool onButtonPressed,
			bool onShortPress, bool onDoublePress, bool onLongPressStart,
			bool onLongPressRepeat, bool onLongPressStop, bool onButtonStuckOrFree)
		{
			if(!IsInstanceValid(instanceNo, InputInstanceTypes.PushButton)) return false;

			uint eventFilter = 0;
			eventFilter |= (uint)(onButtonReleased ? 0x01 : 0);
			eventFilter |= (uint)(onButtonPressed ? 0x02 : 0);
			eventFilter |= (uint)(onShortPress ? 0x04 : 0);
			eventFilter |= (uint)(onDoublePress ? 0x08 : 0);
			eventFilter |= (uint)(onLongPressStart ? 0x10 : 0);
			eventFilter |= (uint)(onLongPressRepeat ? 0x20 : 0);
			eventFilter |= (uint)(onLongPressStop ? 0x40 : 0);
			eventFilter |= (uint)(onButtonStuckOrFree ? 0x80 : 0);
			// The range check inside SetInstanceEventFilter already passed through IsInstanceValid
			// above, so its result is not needed here.
			SetInstanceEventFilter(instanceNo, eventFilter);
			return true;
		}

		/// <summary>
		/// The occupancy-sensor timers store the byte unchanged and require an OccupancySensor
		/// entry at the index.
		/// </summary>
		public bool SetOccupancySensorHoldTimer(byte instanceNo, byte value)
		{
			if(!IsInstanceValid(instanceNo, InputInstanceTypes.OccupancySensor)) return false;

			string key = DaliDevicePropertyIds.CreatePropIdInpInstancePrefix(instanceNo)
				+ DaliDevicePropertyIds.PropIdInpInstanceOsHoldTimer;
			_properties[key] = value;
			return true;
		}
		public bool SetOccupancySensorReportTimer(byte instanceNo, byte value)
		{
			if(!IsInstanceValid(instanceNo, InputInstanceTypes.OccupancySensor)) return false;

			string key = DaliDevicePropertyIds.CreatePropIdInpInstancePrefix(instanceNo)
				+ DaliDevicePropertyIds.PropIdInpInstanceOsReportTimer;
			_properties[key] = value;
			return true;
		}
		public bool SetOccupancySensorDeadtimeTimer(byte instanceNo, byte value)
		{
			if(!IsInstanceValid(instanceNo, InputInstanceTypes.OccupancySensor)) return false;

			string key = DaliDevicePropertyIds.CreatePropIdInpInstancePrefix(instanceNo)
				+ DaliDevicePropertyIds.PropIdInpInstanceOsDeadtimeTimer;
			_properties[key] = value;
			return true;
		}
		/// <summary>
		/// Five bits are used, 0x01 to 0x10. For example, onOccupied with onVacant gives 0x03, and
		/// the upper bits stay clear.
		/// </summary>
		public bool SetOccupancySensorEventFilter(byte instanceNo, bool onOccupied, bool onVacant,
			bool onRepeat, bool onMovement, bool onNoMovement)
		{
			if(!IsInstanceValid(instanceNo, InputInstanceTypes.OccupancySensor)) return false;

			uint eventFilter = 0;
			eventFilter |= (uint)(onOccupied ? 0x01 : 0);
			eventFilter |= (uint)(onVacant ? 0x02 : 0);
			eventFilter |= (uint)(onRepeat ? 0x04 : 0);
			eventFilter |= (uint)(onMovement ? 0x08 : 0);
			eventFilter |= (uint)(onNoMovement ? 0x10 : 0);
			SetInstanceEventFilter(instanceNo, eventFilter);
			return true;
		}

		private bool IsInstanceNoValid(byte instanceNo)
		{
			// A byte cannot be negative, so only the upper bound needs a test. An empty Instances
			// array rejects every number.
			return Instances.Length > instanceNo;
		}
		private bool IsInstanceValid(byte instanceNo, InputInstanceTypes instanceType)
		{
			if(!IsInstanceNoValid(instanceNo)) return false;
			return Instances[instanceNo] == instanceType;
		}
    }
}
