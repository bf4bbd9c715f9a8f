using Torverex.Contracts.Internal.Common;
using Newtonsoft.Json.Linq;

namespace Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;

/// <summary>
/// Repository of functional interfaces for SymplTrace.
/// </summary>
public interface ISymplTraceInterfaceRepository : IFunctionalInterfaceRepository<ISymplTraceController>
{
    /// <summary>
    /// Notes that some sensor data has updated
    /// </summary>
    event EventHandler<ValueEventArgs<SymplTraceSensorData>> SensorDataTransmitted;

    /// <summary>
    /// Notes that some tracking device tag has been detected
    /// </summary>
    event EventHandler<ValueEventArgs<JObject>> TrackingTagDetectionTransmitted;
}
