/*
 * Holds the shared descriptors for relay buses: the bus type named "Relay", the prefix that marks
 * relay attributes and an InitializeOnLoad flag that defaults to false.
 */
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using BusDescriptorType = Torverex.Devices.Configuration.Types.BusInterfaceType;
using Torverex.Devices.Configuration.Attributes;

namespace Torverex.Devices.Interfaces.Relay.Topology
{
    public static class RelayBusInterface
    {
        /// <summary>
        /// Not readonly; RelayInterface matches relay attribute identifiers against it.
        /// </summary>
        public static string RelayAttributePrefix;

        public static readonly BoolAttributeDescriptor AttributeInitializeOnLoad = new BoolAttributeDescriptor("InitializeOnLoad", AttributeDescriptions.RelayOnLoad, false);

        public static readonly IBusInterfaceType Type = new BusDescriptorType("Relay", null, null);

    }
}
