namespace Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;

/// <summary>
/// Defines the public interface of the ENet manager.
/// </summary>
public interface IENetManager
{
    /// <summary>
    /// Gets or sets value that defines a filter for network interfaces that the manager is allowed to use.
    /// Whenever the filter changes, the ENet manager reevaluates the available interfaces and applies the
    /// resulting interfaces as ENet2 interfaces.
    /// </summary>
    /// <returns>
    /// An <see cref="Array"/> containing IP addresses of the network interfaces that the manager shall use.
    /// </returns>
    string[] InterfaceFilter { get; set; }

    /// <summary>
    /// Enables the manager to spawn a master beacon and let the device discovery
    /// collect ENet2 devices.
    /// </summary>
    void Enable();

    /// <summary>
    /// Disables the manager to let the device discovery collect ENet2 devices.
    /// </summary>
    void Disable();

    /// <summary>
    /// Gets the local electronic performance index if available.
    /// </summary>
    uint GetLocalPerformanceIndex();
}
