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
        /// No device type known yet (the name the DALI line engine uses for <see cref="None"/>).
        /// </summary>
        Undefined = None
    }
}
