using System.Collections.Generic;

using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Contracts.Internal.Configuration
{
  /// <summary>
  /// Interface implemented by the BusRoleObserver
  /// </summary>
  public interface IBusRole
  {
    /// <summary>
    /// Gets the device interfaces of all devices connected to this bus role.
    /// </summary>
    IEnumerable<IBusInterface> Devices { get; }

    /// <summary>
    /// Gets the bus where this bus role is part of.
    /// </summary>
    IBus Bus { get; }

    /// <summary>
    /// Gets the description of this bus role.
    /// </summary>
    IBusRoleDescriptor Description { get; }

    /// <summary>
    /// Determines whether the bus role is connected with a device.
    /// </summary>
    /// <returns>Returns (boolean) the result.</returns>
    bool IsConnected();

    /// <summary>
    /// Connects the specified bus interface to the bus role.
    /// </summary>
    /// <param name="deviceInterface">Bus interface to connect.</param>
    void Connect(IBusInterface deviceInterface);

    /// <summary>
    /// Disconnects the specified bus interface from the bus role.
    /// </summary>
    /// <param name="deviceInterface">Bus interface to disconnect.</param>
    void Disconnect(IBusInterface deviceInterface);
  }
}
