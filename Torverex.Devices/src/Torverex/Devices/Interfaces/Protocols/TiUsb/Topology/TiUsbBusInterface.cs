/*
 * Builds the TiUsb bus interface type once, in the static constructor, with a single string
 * attribute named SerialNo. Device types in this namespace attach it as their USB interface.
 */
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Topology
{
    /// <summary>
    /// The bus interface of TiUsb devices.
    /// </summary>
    public static class TiUsbBusInterface
    {
        public static readonly StringAttributeDescriptor AttributeSerialNo;
        public static readonly IBusInterfaceType Type;

        static TiUsbBusInterface()
        {
            AttributeSerialNo = new StringAttributeDescriptor("SerialNo", AttributeDescriptions.Empty, null, default(int?));
            AttributeDescriptorBase[] attributes = new AttributeDescriptorBase[] { AttributeSerialNo };
            Type = new BusInterfaceType("TiUsb", attributes, null);
        }
    }
}
