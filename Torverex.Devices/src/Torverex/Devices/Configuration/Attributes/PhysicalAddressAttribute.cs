/*
 * Holds a PhysicalAddress, the hardware address type of System.Net.NetworkInformation, and adds no
 * checks. All behavior is inherited from AttributeAccessor.
 */
using System.Net.NetworkInformation;

using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Attributes
{
  internal sealed class PhysicalAddressAttribute : AttributeAccessor<PhysicalAddress>
  {
    public PhysicalAddressAttribute(
      IAttributedElement owner,
      IPhysicalAddressAttributeDescriptor descriptor)
      : base(owner, descriptor)
    {
    }
  }
}
