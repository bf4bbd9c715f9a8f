/*
 * Describes one bus interface of a device type: its name, interface type, description and
 * attribute descriptors, and the function descriptors it holds. It also declares a factory method
 * that adds new functions.
 */
using System.Collections.ObjectModel;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    /// <summary>
    /// Represents a single interface of a device supporting a certain bus type.
    /// </summary>
    public interface IBusInterfaceDescriptor
    {
        string Name { get; }

        IBusInterfaceType Type { get; }

        ReadOnlyCollection<IDeviceFunctionDescriptor> Elements { get; }

        ReadOnlyCollection<IAttributeDescriptorBase> Attributes { get; }

        string Description { get; }

        /// <summary>
        /// The parameters match every member of IDeviceFunctionDescriptor except BusInterface, so
        /// one call supplies all parts of the new function.
        /// </summary>
        IDeviceFunctionDescriptor CreateFunction(string name, IDeviceFunctionType type, IDeviceFunctionAddressDescriptor addressDescriptor, IValueDataAddressMapping addressMapping, IDeviceFunctionChannelDescriptor channelDescriptor, IDeviceFunction2DMapping mapping2D);
    }
}
