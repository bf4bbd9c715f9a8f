/*
 * Stores a network hardware address as a PhysicalAddress configuration value. Since it is a
 * reference type, the inherited setter's object.Equals check decides whether change events fire.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using System.Net.NetworkInformation;

namespace Torverex.Devices.Configuration.Accessors
{
    internal sealed class MacAddressAttributeAccessor : AttributeAccessor<PhysicalAddress>
    {
        public MacAddressAttributeAccessor(IAttributedElement owner, IPhysicalAddressAttributeDescriptor descriptor)
            : base(owner, descriptor)
        {
        }
    }
}
