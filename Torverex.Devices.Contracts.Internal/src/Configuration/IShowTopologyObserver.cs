using Torverex.Devices.Contracts.Internal.Configuration.Exceptions;

namespace Torverex.Devices.Contracts.Internal.Configuration
{
  /// <summary>
  /// Interface implemented by the ShowTopologyObserver
  /// </summary>
  public interface IShowTopologyObserver
  {
    /// <summary>
    /// Gets the system model.
    /// </summary>
    ISystemModel Model { get; }

    /// <summary>
    /// Active Configuration.
    /// </summary>
    void Activate();

    /// <summary>
    /// Deactive Configuration Notifications.
    /// </summary>
    void Deactivate();
  }
}
