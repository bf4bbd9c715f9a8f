namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    /// <summary>
    /// None is the default value 0 and precedes the ballast and input kinds.
    /// </summary>
    public enum DaliDeviceType
    {
        None,
        StdBallast,
        OsmInput,
        OsmButtonSwitchInput,
        OsmMotionDetectorInput,
        OsmLightSensorInput,
        StdInput,
        StdInputGeneric,
        StdInputPushButton,
        StdInputAbsoluteInput,
        StdInputOccupancySensor,
        StdInputLightSensor,

        /// <summary>
        /// No device type given (the DALI line engine's device configuration operations).
        /// </summary>
        Undefined
    }
}
