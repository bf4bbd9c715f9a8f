using System.Net.NetworkInformation;

namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    /// <summary>
    /// The descriptor of an attribute that holds a physical (MAC) address.
    /// </summary>
    public interface IPhysicalAddressAttributeDescriptor : IAttributeDescriptor<PhysicalAddress>
    {
    }
}
