using System;
using System.Collections.ObjectModel;

using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Contracts.Internal.Configuration
{
  /// <summary>
  /// Interface implemented by the BusObserver
  /// </summary>
  public interface IBus : IAttributedElement
  {
    /// <summary>
    /// Roles associated to this bus
    /// </summary>
    ReadOnlyCollection<IBusRole> Roles { get; }

    /// <summary>
    /// Returns the bus role with the specifed role from within the bus.
    /// </summary>
    /// <param name="descriptor">Role to find within the bus.</param>
    /// <returns>Returns the found role.</returns>
    IBusRole GetRole(IBusRoleDescriptor descriptor);

    /// <summary>
    /// Returns the bus role with the specifed name from within the bus, or null if not found.
    /// </summary>
    /// <param name="name">Role to find within the bus.</param>
    /// <returns>Returns the found role.</returns>
    IBusRole FindRole(string name);

    /// <summary>
    /// Type of this Bus
    /// </summary>
    IBusType Type { get; }
  }
}
