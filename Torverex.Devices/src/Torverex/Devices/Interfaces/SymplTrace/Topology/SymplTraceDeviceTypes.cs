using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Protocols.MDns.Topology;
using Torverex.Devices.Interfaces.SymplTrace;

namespace Torverex.Devices.Interfaces.SymplTrace.Topology
{
    /// <summary>
    /// Contains all device types that are supported by the <see cref="SymplTraceCommunicationManager"/> communication manager.
    /// </summary>
    public static class SymplTraceDeviceTypes
    {
        /// <summary>
        /// Gets the collection of all master types that are supported by <see cref="SymplTraceCommunicationManager"/>.
        /// </summary>
        public static readonly IReadOnlyCollection<ISystemDeviceType> SymplTraceMasterDevices;

        /// <summary>
        /// Gets the collection of all sensor types that are supported by <see cref="SymplTraceCommunicationManager"/>.
        /// </summary>
        public static readonly IReadOnlyCollection<ISystemDeviceType> SymplTraceSensorDevices;

        /// <summary>
        /// Get the device type of the <see cref="SymplTraceMasterBox"/> device.
        /// </summary>
        public static readonly ISystemDeviceType SymplTraceController;

        /// <summary>
        /// Gets the device type of the <see cref="SymplTraceSensorBox"/> device.
        /// </summary>
        public static readonly ISystemDeviceType SymplTraceSensor;


        /// <summary>
        /// Gets the string attribute descriptor that represents the username of the Symplicity Trace user.
        /// </summary>
        public static readonly StringAttributeDescriptor AttributeUsername;

        /// <summary>
        /// Gets the string attribute descriptor that represents the password of the Symplicity Trace user.
        /// </summary>
        public static readonly SecureStringAttributeDescriptor AttributePassword;


        /// <summary>
        /// Gets the device class under which all sensor types are retained.
        /// </summary>
        public static readonly DeviceFunctionClass SymplTraceDeviceClass;

        /// <summary>
        /// Gets the device function type of the Symplicity Trace masterbox.
        /// </summary>
        public static readonly DeviceFunctionType SymplTraceControllerDeviceType;

        /// <summary>
        /// Gets the device function type of the Symplicity Trace megabox.
        /// </summary>
        public static readonly DeviceFunctionType SymplTraceSensorDeviceType;


        /// <summary>
        /// Initializes static members of the <see cref="SymplTraceDeviceTypes"/> class.
        /// </summary>
        static SymplTraceDeviceTypes()
        {
            // All Symplicity Trace function types share this single "Sensor" device class.
            SymplTraceDeviceClass = new DeviceFunctionClass("Sensor");

            // The function types must exist before the device types below, which reference them.
            SymplTraceControllerDeviceType = new DeviceFunctionType("Symplicity Trace Masterbox", SymplTraceDeviceClass, SymplTraceSensorBus.MasterBusInterfaceType);
            SymplTraceSensorDeviceType = new DeviceFunctionType("Symplicity Trace Sensor Box", SymplTraceDeviceClass, SymplTraceSensorBus.SlaveBusInterfaceType);

            // The attributes must be created before CreateControllerType, which captures them in
            // its attribute array; reordering would store nulls.
            AttributeUsername = new StringAttributeDescriptor("Username", "General", "The user name that is used to authenticate the connection to the Symplicity Trace interface.");
            AttributePassword = new SecureStringAttributeDescriptor("Password", "General", "The password that is used to authenticate the user \"Administrator\" in the Symplicity Trace interface.");

            // The controller and sensor types share one icon key.
            SymplTraceController = CreateControllerType("Symplicity Trace Masterbox", "A Symplicity Trace Masterbox interface is a radio communication device controlling up to four Symplicity Trace Megaboxes (Master Sensor Boxes). Communication between the Masterbox and the Gateway is based on Ethernet.", "SymplicityTraceMasterBox");
            SymplTraceSensor = CreateSensorType("Symplicity Trace Sensor Box", "", "SymplicityTraceMasterBox");

            // These lists back IsSupportedType; a new device type must be added here to be
            // recognised.
            SymplTraceMasterDevices = new List<ISystemDeviceType>() { SymplTraceController }.AsReadOnly();
            SymplTraceSensorDevices = new List<ISystemDeviceType>() { SymplTraceSensor }.AsReadOnly();
        }

        /// <summary>
        /// Determines whether the <see cref="SymplTraceCommunicationManager"/> supports the specified type.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>true if the <see cref="SymplTraceCommunicationManager"/> supports the specified type; otherwise false.</returns>
        public static bool IsSupportedType(ISystemDeviceType type)
        {
            // Membership compares instances, so only the static instances created here match.
            return SymplTraceMasterDevices.Contains(type) || SymplTraceSensorDevices.Contains(type);
        }

        private static SystemDeviceType CreateControllerType(string displayName, string description, string iconKey)
        {
            // Only the controller type carries login attributes; sensor types have none.
            SystemDeviceType type = new SystemDeviceType(iconKey, null, displayName, null, description, false, new AttributeDescriptorBase[] { AttributeUsername, AttributePassword });

            // The controller is discoverable over mDNS and also provides the master side of the
            // sensor bus.
            type.CreateBusInterface(MDnsDiscoverableBusInterface.Type, MDnsDiscoverableBusInterface.Type.Name);
            type.CreateBusInterface(SymplTraceSensorBus.MasterBusInterfaceType, SymplTraceSensorBus.MasterBusInterfaceType.Name)
                .CreateFunction("Sensor", SymplTraceControllerDeviceType, new DefaultDeviceFunctionAddressDescriptor(), null, null, new DeviceFunction2DMapping(0, 0, 250, 250, 0, 0));
            // The controller layout is 375 x 375, larger than the 250 x 250 sensor layout.
            type.LayoutDescriptor = new LayoutDescriptor(1, 1, 1, 375, 375, 100, 375, 375, 100, true, false);

            return type;
        }

        private static ISystemDeviceType CreateSensorType(string displayName, string description, string iconKey)
        {
            SystemDeviceType type = new SystemDeviceType(iconKey, null, displayName, null, description, false, null);
            // Sensor boxes attach only through the slave bus interface, so they can only sit below
            // a controller.
            type.CreateBusInterface(SymplTraceSensorBus.SlaveBusInterfaceType, SymplTraceSensorBus.SlaveBusInterfaceType.Name).CreateFunction("Sensor", SymplTraceSensorDeviceType, new DefaultDeviceFunctionAddressDescriptor(), null, null, new DeviceFunction2DMapping(0, 0, 250, 250, 0, 0));
            type.LayoutDescriptor = new LayoutDescriptor(1, 1, 1, 250, 250, 100, 250, 250, 100, true, false);

            return type;
        }
    }
}
