namespace Torverex.Devices.Description;

/// <summary>
/// Denotes sensor types.
/// </summary>
public enum TorverexSensorType
{
    /// <summary>
    /// Unknown sensor
    /// </summary>
    None,

    /// <summary>
    /// Temperature sensor
    /// </summary>
    Temperature,

    /// <summary>
    /// Humidity sensor
    /// </summary>
    Humidity,

    /// <summary>
    /// Intensity sensor
    /// </summary>
    Intensity,

    /// <summary>
    /// Motion sensor
    /// </summary>
    Motion,

    /// <summary>
    /// Power sensor
    /// </summary>
    Power,

    /// <summary>
    /// Energy sensor
    /// </summary>
    Energy,

    /// <summary>
    /// Light Value sensor
    /// </summary>
    LightValue,

    /// <summary>
    /// Person presence sensor
    /// </summary>
    Presence,

    /// <summary>
    /// Distance sensor
    /// </summary>
    Distance,

    /// <summary>
    /// Voltage sensor
    /// </summary>
    Voltage,

    /// <summary>
    /// Current sensor
    /// </summary>
    Current,

    /// <summary>
    /// Frequency sensor
    /// </summary>
    Frequency,

    /// <summary>
    /// Binary switch / event counter
    /// </summary>
    Switch,

    /// <summary>
    /// Relay state of a SymplTrace (virtual sensor)
    /// </summary>
    RelayState,

    /// <summary>
    /// Light level of a SymplTrace (virtual sensor)
    /// </summary>
    SymplLightLevel
}
