/*
 * Stores an IPAddress configuration value. Because IPAddress is a reference type, the inherited
 * setter compares it with object.Equals and does not reject null.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using System.Net;

namespace Torverex.Devices.Configuration.Accessors
{
    internal sealed class IpAddressAttributeAccessor : AttributeAccessor<IPAddress>
    {
        public IpAddressAttributeAccessor(IAttributedElement owner, IIpAddressAttributeDescriptor descriptor)
            : base(owner, descriptor)
        {
        }
    }
}
