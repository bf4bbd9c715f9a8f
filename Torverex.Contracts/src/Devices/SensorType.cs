/*
 * Measured quantity of a sensor; None is value 0, the default.
 */
namespace Torverex.Contracts.Devices
{
    public enum SensorType
    {
        None,
        Temperature,
        Humidity,
        Intensity,
        Motion,
        Power,
        Energy,
        LightValue,
        Presence
    }
}
