using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.Contracts.Internal.Interfaces.EBus;

/// <summary>
/// Summarizes API for live endpoint instances presented by corresponding drivers.
/// </summary>
public interface ILiveEBusEndpoint : IEBusEndpoint, ILiveDevice<ulong>
{
    /// <summary>
    /// Gets the <see cref="ISystemDeviceType"/> of the device handled in legacy eBus eDMX 1 context.
    /// </summary>
    ISystemDeviceType SystemDeviceType { get; }
}
