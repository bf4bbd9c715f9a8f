/*
 * Input device kinds numbered 0 to 6 by declaration order, with None as 0, the default.
 */
namespace Torverex.Dali.Engine
{
    public enum DaliRealOsmInputDeviceType
    {
        None,
        ButtonSwitchInput,
        MotionDetector,
        LightSensor,
        ManualAnalogInput,
        Encoder,
        Buzzer
    }
}
