using System.Net;

namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    /// <summary>
    /// The descriptor of an attribute that holds an IP address.
    /// </summary>
    public interface IIpAddressAttributeDescriptor : IAttributeDescriptor<IPAddress>
    {
    }
}
