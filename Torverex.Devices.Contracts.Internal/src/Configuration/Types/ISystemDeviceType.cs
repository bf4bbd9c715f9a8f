/*
 * Describes a device type that the system model can hold. It lists manufacturer and display names,
 * an OEM code, an icon identifier, a legacy flag and a layout. It also holds the bus interfaces
 * and the connected function classes the type offers, on top of the attributed element type
 * members.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Contracts.Internal.Configuration.Types
{
    public interface ISystemDeviceType : IAttributedElementType
    {
        /// <summary>
        /// The manufacturer of the device.
        /// </summary>
        string Manufacturer { get; }

        string ManufacturerDisplayName { get; }

        /// <summary>
        /// Gets the display name, that an operator may see for this device type.
        /// </summary>
        string DisplayName { get; }

        string SuggestedName { get; }

        int OemCode { get; }

        string IconIdentifier { get; }

        bool IsLegacy { get; }

        ReadOnlyCollection<IBusInterfaceDescriptor> BusInterfaces { get; }

        ReadOnlyCollection<IDeviceFunctionClass> ConnectedFunctionClasses { get; }

        /// <summary>
        /// This is the only settable member of the type.
        /// </summary>
        ILayoutDescriptor LayoutDescriptor { get; set; }

        /// <summary>
        /// Only type and name are required; connected function classes, attributes and description
        /// default to null.
        /// </summary>
        IBusInterfaceDescriptor CreateBusInterface(IBusInterfaceType type, string name, IDeviceFunctionClass[] connectedFunctionClasses = null, 
            IEnumerable<IAttributeDescriptorBase> attributes = null, string description = null);
    }
}
