using System;
using A;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Description
{
    /// <summary>
    /// The class that provides a description of the Sympholight bus interface type.
    /// </summary>
    public static class SymplBusInterface
    {
        /// <summary>
        /// A reference to an object providing the <see cref="P:Torverex.Devices.Description.SymplBusInterface.AttributeUniqueId" /> attribute descriptor.
        /// </summary>
        public static readonly GuidAttributeDescriptor AttributeUniqueId;

        /// <summary>
        /// A reference to an object providing the <see cref="T:Torverex.Devices.Description.SymplBusInterface" /> bus interface type.
        /// </summary>
        public static readonly IBusInterfaceType Type;

        /// <summary>
        /// Defines the bus type with a single unique-id attribute; an entry whose id was never set
        /// holds Guid.Empty.
        /// </summary>
        static SymplBusInterface()
        {
            AttributeUniqueId = new GuidAttributeDescriptor(LFD.K(78989), AJD.K, Guid.Empty);
            AttributeDescriptorBase[] attributes = { AttributeUniqueId };
            // Each entry in the attributes array becomes an identifying attribute of this bus
            // type.
            Type = new BusInterfaceType(LFD.K(83911), attributes, null);
        }
    }
}
