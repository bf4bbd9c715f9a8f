using A;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Interfaces.EBus.Topology
{
    /// <summary>
    /// Represents the EBus endpoint bus interface.
    /// </summary>
    public static class EBusEndpointBusInterface
    {
        /// <summary>
        /// The EBus endpoint UID.
        /// </summary>
        public static readonly ULongAttributeDescriptor AttributeUid = new ULongAttributeDescriptor(LFD.K(60713), AttributeDescriptions.UniqueId, 0);

        /// <summary>
        /// Represents the EBus endpoint bus interface type.
        /// </summary>
        public static readonly IBusInterfaceType Type = new BusInterfaceType(LFD.K(60720), null, null);
    }
}
