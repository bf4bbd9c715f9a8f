/*
 * Read-only view of one device function: its name and type, the bus interface it sits on, and the
 * address, value mapping, channel and 2D mapping descriptors that
 * IBusInterfaceDescriptor.CreateFunction takes.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    /// <summary>
    /// Represents a function of a device.
    /// </summary>
    public interface IDeviceFunctionDescriptor
    {
        string Name { get; }

        IDeviceFunctionType Type { get; }

        IDeviceFunctionAddressDescriptor AddressDescriptor { get; }

        IBusInterfaceDescriptor BusInterface { get; }

        IValueDataAddressMapping ValueDataAddressMapping { get; }

        IDeviceFunctionChannelDescriptor FunctionChannelDescriptor { get; }

        IDeviceFunction2DMapping Mapping2D { get; }
    }
}
