using System;
using System.Collections.ObjectModel;

using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Exceptions;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using System.Collections.Generic;

namespace Torverex.Devices.Contracts.Internal.Configuration
{
  /// <summary>
  /// The system device is used internally to represent the system devices
  /// </summary>
  public interface ISystemDevice : IAttributedElement
  {
    /// <summary>
    /// Gets the device type of this system device.
    /// </summary>
    ISystemDeviceType Type { get; }

    /// <summary>
    /// Returns the bus interfaces of this device.
    /// In the case of a fixture this means the interfaces found on the proper descriptor.
    /// In the case of a controller or endpoint this means just one interface.
    /// This interface does not reflect the connections in the current ShowTopology and is not affected by them.
    /// </summary>
    ReadOnlyCollection<IBusInterface> BusInterfaces { get; }

    /// <summary>
    /// Finds the sole interface of a specified type among the device's bus interfaces.
    /// </summary>
    /// <param name="interfaceType">The interface type the searched interface shall be of.</param>
    /// <returns>Null if no interface exists of the specified type or multiple ones exist.
    /// The found ENet2Interface in case of exactly one interface of the specified type is found.</returns>
    IBusInterface FindSoleInterface(IBusInterfaceType interfaceType);

    /// <summary>
    /// Returns the bus interfaces of this device with the specified type.
    /// </summary>
    /// <param name="interfaceType">The interface type the searched interface shall be of.</param>
    /// <returns>An empty collection if no interface corresponds to the request.</returns>
    ReadOnlyCollection<IBusInterface> GetInterfaces(IBusInterfaceType interfaceType);

    /// <summary>
    /// Returns the elements with the specified type from this device.
    /// </summary>
    /// <param name="type">The type of the functions.</param>
    /// <returns>Null if no function corresponds to the request.</returns>
    List<IDeviceFunction> FindElements(IDeviceFunctionClass type);
    
    /// <summary>
    /// Returns the bus interface with the specified name from within this system device.
    /// </summary>
    /// <param name="name">System device to find within the model. </param>
    /// <returns> Returns the found device.</returns>
    IBusInterface FindBusInterface(string name);
  }
}
