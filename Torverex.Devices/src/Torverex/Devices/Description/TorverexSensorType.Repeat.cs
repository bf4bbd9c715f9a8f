/*
 * Enumerates sensor kinds. None is 0 and therefore the default, and the values run in order up to
 * Switch at 13.
 */
namespace Torverex.Devices.Description
{
    public enum TorverexSensorType
    {
        None,
        Temperature,
        Humidity,
        Intensity,
        Motion,
        Power,
        Energy,
        LightValue,
        Presence,
        Distance,
        Voltage,
        Current,
        Frequency,
        Switch
    }
}
