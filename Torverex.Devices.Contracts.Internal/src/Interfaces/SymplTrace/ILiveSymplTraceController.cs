using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;

/// <summary>
/// The Summary specific for a live sympl trace controller instance.
/// </summary>
public interface ILiveSymplTraceController<TIdentifierType> : ILiveInterface, ILiveDevice<TIdentifierType>
{
    /// <summary>
    /// Releases the resources held by the controller instance.
    /// </summary>
    void Dispose();

    /// <summary>
    /// Gets the <see cref="ISystemDeviceType"/> to handle within legacy eBus eDMX 1 context.
    /// </summary>
    ISystemDeviceType SystemDeviceType { get; }
}
