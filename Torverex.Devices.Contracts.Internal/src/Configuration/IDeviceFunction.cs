using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Contracts.Internal.Configuration
{
  /// <summary>
  /// Interface implemented by the DeviceFunctionObserver
  /// </summary>
  public interface IDeviceFunction : IAttributedElement
  {
    /// <summary>
    /// Gets the device function descriptor.
    /// </summary>
    IDeviceFunctionDescriptor Descriptor { get; }

    /// <summary>
    /// Gets the bus interface this element belongs to.
    /// </summary>
    IBusInterface BusInterface { get; }

    /// <summary>
    /// Gets the model which this element is part of. This is because the universe element 
    /// will wish to iterate through all the modules.
    /// </summary>
    ISystemModel Model { get; }
  }

  /// <summary>
  /// This class is used to return the '2d' functions.
  /// </summary>
  public interface IDeviceFunction2DMapping
  {
    /// <summary>
    /// The X - offset of the object relative to its parent.
    /// </summary>
    double OffsetX { get; }

    /// <summary>
    /// The Y - offset of the object relative to its parent.
    /// </summary>
    double OffsetY { get; }

    /// <summary>
    /// The width of the device when unrotated.
    /// </summary>
    double Width { get; }

    /// <summary>
    /// The height of the device when unrotated.
    /// </summary>
    double Height { get; }

    /// <summary>
    /// The X - Coordinate of the device on the surface.
    /// </summary>
    double PosX { get; }

    /// <summary>
    /// The Y - Coordinate of the device on the surface.
    /// </summary>
    double PosY { get; }
  }

  /// <summary>
  /// Class of device functions.
  /// </summary>
  public interface IDeviceFunctionClass
  {
    /// <summary>
    /// Name of the traversable type.
    /// </summary>
    string Name { get; }
  }
}
