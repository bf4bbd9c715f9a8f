namespace Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;

/// <summary>
/// Defines an api that can be used to observe the <see cref="IENetManager"/>.
/// </summary>
public interface IENetManagerObserver
{
    /// <summary>
    /// Activates an observation of the <see cref="IENetManager"/>. Use <see cref="Deactivate"/> vice versa.
    /// </summary>
    void Activate();

    /// <summary>
    /// Deactivates an observation of the <see cref="IENetManager"/>. Use <see cref="Activate"/> vice versa.
    /// </summary>
    void Deactivate();
}
