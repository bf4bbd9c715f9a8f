using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.VideoInput.Contracts.DeviceManagement
{
    /// <summary>
    /// The bus interface of a network video stream, with its attributes.
    /// </summary>
    public interface IVideoSourceNetworkStreamBusInterface
    {
        /// <summary>
        /// Gets the bus interface type.
        /// </summary>
        IBusInterfaceType Type { get; }

        /// <summary>
        /// Gets the attribute that holds the address of the stream.
        /// </summary>
        IIpAddressAttributeDescriptor AttributeIp { get; }
    }
}
