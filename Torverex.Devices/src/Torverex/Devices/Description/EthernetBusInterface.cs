using A;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Description
{
    /// <summary>
    /// The class that provides a description of the Ethernet bus interface type.
    /// </summary>
    public static class EthernetBusInterface
    {
        /// <summary>
        /// A reference to an object providing the <see cref="P:Torverex.Devices.Description.EthernetBusInterface.AttributeMac" /> attribute descriptor.
        /// </summary>
        public static readonly PhysicalAddressAttributeDescriptor AttributeMac;

        /// <summary>
        /// A reference to an object providing the <see cref="T:Torverex.Devices.Description.EthernetBusInterface" /> bus interface type.
        /// </summary>
        public static readonly IBusInterfaceType Type;

        /// <summary>
        /// Defines the Ethernet bus type with one physical address attribute, which has no default
        /// value (null).
        /// </summary>
        static EthernetBusInterface()
        {
            AttributeMac = new PhysicalAddressAttributeDescriptor(LFD.K(83887), AJD.D, null);
            AttributeDescriptorBase[] attributes = {AttributeMac};
            // The MAC descriptor is the only attribute this type declares.
            Type = new BusInterfaceType(LFD.K(83894), attributes, null);
        }
    }
}
