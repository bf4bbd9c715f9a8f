using System;
using Torverex.Base.Devices;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.Dali;
// The DALI line bus, its bus interfaces and the device address attribute types, taken out of
// DaliBallastConfiguration.cs (whose device configurations wait for the live DALI devices and whose
// scene types wait for DaliDeviceSceneDefinition) so they build on their own.
namespace Torverex.Devices.Interfaces.Dali.Topology
{
    // An attribute accessor for a DaliDeviceAddress value.
    internal sealed class DaliDeviceAddressAttributeAccessor : AttributeAccessor<DaliDeviceAddress>
    {
        /// <summary>
        /// Adds nothing to the base accessor; it only fixes the value type to DaliDeviceAddress.
        /// </summary>
        internal DaliDeviceAddressAttributeAccessor(IAttributedElement element, DaliDeviceAddressAttributeDescriptor attribute)
            : base(element, attribute)
        {
        }
    }
}
namespace Torverex.Devices.Interfaces.Dali.Topology
{
    // An attribute descriptor for a DaliDeviceAddress value.
    public sealed class DaliDeviceAddressAttributeDescriptor : AttributeDescriptor<DaliDeviceAddress>
    {
        /// <summary>
        /// Every attribute of this kind is serialized through the shared
        /// DaliDeviceAddressSerializer.
        /// </summary>
        public DaliDeviceAddressAttributeDescriptor(string name, string description, DaliDeviceAddress defaultValue) : base(name, description, defaultValue, DaliDeviceAddressSerializer.Instance)
        {
        }
        /// <summary>
        /// Each owner element gets its own accessor bound to this descriptor.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new DaliDeviceAddressAttributeAccessor(owner, this);
        }
    }
}
namespace Torverex.Devices.Interfaces.Dali.Topology
{
    // A simple serializer of DaliDeviceAddress values.
    public sealed class DaliDeviceAddressSerializer : IValueTypeSerializer<DaliDeviceAddress>
    {
        /// <summary>
        /// The private constructor leaves Instance as the only object of this type.
        /// </summary>
        private DaliDeviceAddressSerializer()
        {
        }

        // The singleton instance of this class.
        public static readonly DaliDeviceAddressSerializer Instance = new DaliDeviceAddressSerializer();

        #region Implementation of the IAttributeSerializer<DaliDeviceAddress> interface

        public string GetTextValue(DaliDeviceAddress value)
        {
            // The text form is whatever DaliDeviceAddress.ToString gives. Parsing it back with
            // TryParse should give the same address.
            return value.ToString();
        }

        #endregion Implementation of the IAttributeSerializer<DaliDeviceAddress> interface

        #region Implementation of the IValueTypeSerializer<DaliDeviceAddress> interface

        public bool ParseTextValue(string textValue, bool requiresValue, DaliDeviceAddress fallbackValue, out DaliDeviceAddress value)
        {
            // The fallback is assigned first so the out value is always defined. When parsing
            // fails, the method returns false and the fallback is kept. The requiresValue argument
            // is not used.
            value = fallbackValue;

            DaliDeviceAddress convertedValue;
            bool parsed = DaliDeviceAddress.TryParse(textValue, out convertedValue);
            if (parsed)
            {
                value = convertedValue;
            }

            return parsed;
        }

        #endregion Implementation of the IAttributeSerializer<DaliDeviceAddress> interface
    }
}
namespace Torverex.Devices.Interfaces.Dali.Topology
{
    // The settings associated with a DALI line input bus.
    public static class DaliLineBus
    {
        #region Descriptor definitions

        // The master bus role descriptor.
        public static readonly BusRoleDescriptor MasterRole =
            new BusRoleDescriptor("Master", DaliLineOutputBusInterface.Type, 1);

        // The slave bus role descriptor.
        public static readonly BusRoleDescriptor SlaveRole =
            new BusRoleDescriptor("Slave", DaliLineInputBusInterface.Type, 64);

        #endregion Descriptor definitions
        #region Attribute descriptor definitions

        // Publicly accessible literal value for 'LineInputType' value for Dali Line InputBus element.

        public static string IdentifierLineInputType = "LineInputType";

        /// <summary>
        /// The default input type is Master.
        /// </summary>
        public static readonly EnumAttributeDescriptor<DaliLineInputType> AttributeLineInputType =
            new EnumAttributeDescriptor<DaliLineInputType>(
            IdentifierLineInputType,
            AttributeDescriptions.DaliLineInputType,
            DaliLineInputType.Master,
            false);

        #endregion
        #region DaliLineInput Bus Type

        /// <summary>
        /// Type is built in the static constructor so the role and attribute descriptors above are
        /// already initialised. Initialised fields run in text order before the static constructor
        /// body.
        /// </summary>
        static DaliLineBus()
        {
            // The bus allows one master role on the output interface and up to 64 slave roles on
            // the input interface.
            Type = new BusType(
                "DaliLineInput",
                new IBusRoleDescriptor[] { MasterRole, SlaveRole },
                new AttributeDescriptorBase[] { AttributeLineInputType },
                null
                );
        }
        #endregion

        /// <summary>
        /// This is null only until the static constructor has run.
        /// </summary>
        public static readonly BusType Type;

    }
}
namespace Torverex.Devices.Interfaces.Dali.Topology
{
    // An interface type definition for a DALI line input bus interface.
    public class DaliLineInputBusInterface
    {
        // Constructor.
        public DaliLineInputBusInterface()
        {
        }

        #region Type instance

        // Gets the singleton instance of this type.
        public static readonly IBusInterfaceType Type = new BusInterfaceType("", null);

        #endregion Type instance
        #region Bus interface attribute descriptors
        /// <summary>
        /// A new address attribute defaults to DaliDeviceAddress.Empty until an address is
        /// assigned.
        /// </summary>
        public static readonly DaliDeviceAddressAttributeDescriptor AttributeDeviceAddress =
          new DaliDeviceAddressAttributeDescriptor(
            "DeviceAddress",
            AttributeDescriptions.DaliDeviceAddress,
            DaliDeviceAddress.Empty);
        #endregion Bus interface attribute descriptors
    }
}
namespace Torverex.Devices.Interfaces.Dali.Topology
{
    // An interface type definition for a DALI line output bus interface.
    public static class DaliLineOutputBusInterface
    {
        #region Type instance

        // Gets the singleton instance of this type.
        public static readonly IBusInterfaceType Type = new BusInterfaceType("", null);

        #endregion Type instance
    }
}
