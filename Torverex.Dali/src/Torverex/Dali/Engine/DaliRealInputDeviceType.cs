namespace Torverex.Dali.Engine
{
  /// <summary>Possible device types at address 0.</summary>
  public enum DaliRealInputDeviceType
  {
    /// <summary>
    /// None is the default value, 0, so an unset field reads as no input device.
    /// </summary>
    None,
    ButtonSwitchInput,
    MotionDetector,
    LightSensor,
    ManualAnalogInput,
    Encoder,
    Buzzer,
  }
}
