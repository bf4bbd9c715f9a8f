/*
 * Configuration for a DALI input device whose instances are typed by InputInstanceTypes. Each
 * setter addresses one instance by its byte instanceNo and reports success as a bool. Timer and
 * hysteresis values are bytes, limited to 0 to 255.
 */
namespace Torverex.Contracts.Dali
{
    public interface IDaliInputConfiguration : IDaliDeviceConfiguration
    {
        InputInstanceTypes[] Instances { get; }

        /// <summary>
        /// The refresh rate is a whole number of seconds as a uint. The event filter here is a raw
        /// uint mask, while the push-button and occupancy filter setters take one bool per event.
        /// </summary>
        bool SetInstanceValueRefreshRate(byte instanceNo, uint timeInSeconds);
        bool SetInstanceEventFilter(byte instanceNo, uint filter);

        // Light Sensor Settings
        bool SetLightSensorReportTimer(byte instanceNo, byte value);
        /// <summary>
        /// Hysteresis and its minimum are separate byte settings on the same instance.
        /// </summary>
        bool SetLightSensorHysteresis(byte instanceNo, byte value);
        bool SetLightSensorDeadtimeTimer(byte instanceNo, byte value);
        bool SetLightSensorHysteresisMin(byte instanceNo, byte value);

        // Pushbutton Settings
        bool SetPushButtonShortTimer(byte instanceNo, byte value);
        bool SetPushButtonDoubleTimer(byte instanceNo, byte value);
        bool SetPushButtonRepeatTimer(byte instanceNo, byte value);
        bool SetPushButtonStuckTimer(byte instanceNo, byte value);
        /// <summary>
        /// Eight event flags, one per push-button event, in place of the single uint that
        /// SetInstanceEventFilter takes.
        /// </summary>
        bool SetPushButtonEventFilter(byte instanceNo, bool onButtonReleased, bool onButtonPressed, bool onShortPress, bool onDoublePress, bool onLongPressStart, bool onLongPressRepeat, bool onLongPressStop, bool onButtonStuckOrFree);


        // Occupancy Sensor Settings
        bool SetOccupancySensorHoldTimer(byte instanceNo, byte value);
        /// <summary>
        /// Occupancy timers follow the same byte-per-setting pattern as the light sensor timers
        /// above.
        /// </summary>
        bool SetOccupancySensorReportTimer(byte instanceNo, byte value);
        bool SetOccupancySensorDeadtimeTimer(byte instanceNo, byte value);
        /// <summary>
        /// Five occupancy event flags replace a raw filter value.
        /// </summary>
        bool SetOccupancySensorEventFilter(byte instanceNo, bool onOccupied, bool onVacant, bool onRepeat, bool onMovement, bool onNoMovement);
    }
}
