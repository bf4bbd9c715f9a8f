namespace Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;

/// <summary>
/// Classifies SymplTrace sensor data.
/// </summary>
public enum SensorDataClassification
{
    /// <summary>
    /// Live data.
    /// </summary>
    Live = 0,

    /// <summary>
    /// Stored data.
    /// </summary>
    Storage = 1,

    /// <summary>
    /// Informational data.
    /// </summary>
    Info = 2,

    /// <summary>
    /// No data (read by SymplTraceSensorBoxDeviceConfiguration; the value is not known from the code).
    /// </summary>
    NoData = 3
}
