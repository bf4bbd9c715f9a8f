/*
 * Builds the configuration for an input on the SyrovioInput protocol by creating thirteen typed
 * properties, each handed the inherited Properties collection together with its id, default value
 * and bounds. When DaliConfigDevices.Add receives such a config and no real device answers at its
 * short address, it creates an offline DaliRealOsmInput placeholder and initialises it from this
 * config. Later app-data changes are matched by property id through Properties, so the ids set
 * here are what OnPropertyValueChanged uses to find the matching property on the real device.
 */
using System;

using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;


namespace Torverex.Dali.Engine {
    /// <summary>
    /// Configuration for an OSM input. Every property starts in Initial state with no command
    /// sequence attached. It is always registered with instance number 255.
    /// </summary>
    internal class DaliConfigOsmInput : DaliConfigDevice {
        /// <summary>
        /// The fields keep typed handles to the properties built in the constructor. Most are
        /// bytes, while the two lux bounds are ints and the minimum send time is a double, so each
        /// field's type limits the values it can carry.
        /// </summary>
        internal DaliByteProperty PropObjIsPlugAndPlay;
        internal DaliByteProperty PropObjBtnShortPress;
        internal DaliByteProperty PropObjBtnLongPress;
        internal DaliByteProperty PropObjBtnDoublePress;
        internal DaliByteProperty PropObjBtnSwitch;
        internal DaliByteProperty PropObjPirBlockTimeMin;
        internal DaliByteProperty PropObjPirBlockTimeMax;
        internal DaliIntProperty PropObjLsLuxMin;
        internal DaliIntProperty PropObjLsLuxMax;
        internal DaliByteProperty PropObjLsDelta;
        internal DaliDoubleProperty PropObjLsSendTimeMin;
        internal DaliByteProperty PropObjLsSendTimeMax;
        internal DaliByteProperty PropObjLsHighResolution;

        /// <summary>
        /// The protocol type is fixed to SyrovioInput here, which is the case DaliConfigDevices.Add
        /// checks when it builds an OSM placeholder. Short address, device id and device type come
        /// from the caller unchanged.
        /// </summary>
        public DaliConfigOsmInput(byte shortAddress, Guid deviceId, DaliDeviceType deviceType) : base(DaliProtocolType.SyrovioInput, shortAddress, 255, deviceId, deviceType) {
            // Arguments after the sequence types read as default, minimum and maximum. Only
            // plug-and-play uses Initial update priority.
            PropObjIsPlugAndPlay = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdIsPlugAndPlay, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 1, 0, 255, DaliBaseProperty.UpdatePriority.Initial);
            // Each press flag is bounded to 0 or 1, so any other value falls outside its allowed
            // range.
            PropObjBtnShortPress = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnShortPress, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 1, 0, 1, DaliBaseProperty.UpdatePriority.None);
            PropObjBtnLongPress = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnLongPress, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 1, 0, 1, DaliBaseProperty.UpdatePriority.None);
            PropObjBtnDoublePress = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnDoublePress, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 1, 0, 1, DaliBaseProperty.UpdatePriority.None);
            // Switch mode defaults to 0, while the three press events default to 1, meaning on.
            PropObjBtnSwitch = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnSwitch, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 1, DaliBaseProperty.UpdatePriority.None);
            // Both PIR block-time bounds start at 0 and each accepts 0 to 255 on its own. Neither
            // bound is limited by the value of the other.
            PropObjPirBlockTimeMin = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMin, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 255, DaliBaseProperty.UpdatePriority.None);
            PropObjPirBlockTimeMax = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMax, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 255, DaliBaseProperty.UpdatePriority.None);
            // The lower lux bound starts at 0 and, unlike the upper bound, may stay at 0.
            PropObjLsLuxMin = new DaliIntProperty(Properties, DaliDevicePropertyIds.PropIdLsLuxMin, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, int.MaxValue, DaliBaseProperty.UpdatePriority.None);
            // The upper lux bound defaults to 800 and cannot go below 1.
            PropObjLsLuxMax = new DaliIntProperty(Properties, DaliDevicePropertyIds.PropIdLsLuxMax, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 800, 1, int.MaxValue, DaliBaseProperty.UpdatePriority.None);
            // The default of 0 lies below the minimum of 3, so the initial value sits outside the
            // allowed range of 3 to 24.
            PropObjLsDelta = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdLsDelta, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 3, 24, DaliBaseProperty.UpdatePriority.None);
            // This is the only double property here, so fractional send times up to 15.75 are
            // allowed.
            PropObjLsSendTimeMin = new DaliDoubleProperty(Properties, DaliDevicePropertyIds.PropIdLsSendTimeMin, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 15.75, DaliBaseProperty.UpdatePriority.None);
            // The maximum send time is a byte capped at 155, whereas the minimum is a double
            // capped at 15.75. The two send-time properties therefore differ in both type and
            // range.
            PropObjLsSendTimeMax = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdLsSendTimeMax, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 155, DaliBaseProperty.UpdatePriority.None);
            // High resolution is a flag limited to 0 or 1 and starts at 0.
            PropObjLsHighResolution = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdLsHighResolution, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 1, DaliBaseProperty.UpdatePriority.None);
        }
    }
}
