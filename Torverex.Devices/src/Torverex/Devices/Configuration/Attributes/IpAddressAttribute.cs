/*
 * IPAddress attribute with no range or length rule of its own. Reading, writing and change
 * notification all come from AttributeAccessor.
 */
using System.Net;

using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Attributes
{
  internal sealed class IpAddressAttribute : AttributeAccessor<IPAddress>
  {
    public IpAddressAttribute(
      IAttributedElement owner,
      IIpAddressAttributeDescriptor descriptor)
      : base(owner, descriptor)
    {
    }
  }
}
