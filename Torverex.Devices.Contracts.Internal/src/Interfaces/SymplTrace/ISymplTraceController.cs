using Torverex.Contracts.Internal.Common;
using System;
using Newtonsoft.Json.Linq;

namespace Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;

/// <summary>
/// This interface defines all services for SymplTrace
/// </summary>
public interface ISymplTraceController : IFunctionalInterface
{
    /// <summary>
    /// Notes that some sensor data has updated
    /// </summary>
    event EventHandler<ValueEventArgs<SymplTraceSensorData>> SensorDataTransmitted;

    /// <summary>
    /// Notes that some tracking device tag has been detected
    /// </summary>
    event EventHandler<ValueEventArgs<JObject>> TrackingTagDetectionTransmitted;

    /// <summary>
    /// Sets the light value for SymplTrace. (-1 = darkest, 1 = brightest, 0 = default)
    /// </summary>
    void SetLightValue(double value);

    /// <summary>
    /// Sets the relay state for the SymplTrace erelay.
    /// </summary>
    void SetRelayState(RelayState state);

    /// <summary>
    /// Trigger an update of all battery and sensor data
    /// </summary>
    void UpdateAllSensorData();

    /// <summary>
    /// Restarts the SymplTrace device.
    /// </summary>
    void RestartDevice();

    /// <summary>
    /// Resets SymplTrace device to there default settings (all temporary memory will be cleared).
    /// </summary>
    void ResetToDefaults();
}
