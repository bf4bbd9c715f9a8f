using System.Collections.ObjectModel;

using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Contracts.Internal.Configuration
{
  /// <summary>
  /// Interface implemented by the BusInterfaceObserver
  /// </summary>
  public interface IBusInterface : IBusConnectionGuard, IAttributedElement
  {
    /// <summary>
    /// Gets the device which this bus interface belongs to.
    /// </summary>
    ISystemDevice Device { get; }

    /// <summary>
    /// Gets the bus interface descriptor
    /// </summary>
    IBusInterfaceDescriptor Descriptor { get; }

    /// <summary>
    /// Returns all functions that this interface has at its disposition.
    /// </summary>
    ReadOnlyCollection<IDeviceFunction> Functions { get; }

    /// <summary>
    /// Returns the name of the device a fixer interface is connected to. It 
    /// may be called only by busses that are compatible.
    /// </summary>
    IBusRole BusConnection { get; set; }

    /// <summary>
    /// Returns the element with the specified (name) beloning to this bus interface.
    /// </summary>
    /// <param name="name">The name of the element.</param>
    /// <returns>Returns the element is found, otherwise null.</returns>
    IDeviceFunction FindFunction(string name);

    /// <summary>
    /// Returns the device function that corresponds to the element described by the element descriptor.
    /// </summary>
    /// <param name="funcDescriptor">The element descriptor that describes the function to be returned.</param>
    /// <returns>Returns the element.</returns>
    IDeviceFunction CreateFunction(IDeviceFunctionDescriptor funcDescriptor);
  }
}
