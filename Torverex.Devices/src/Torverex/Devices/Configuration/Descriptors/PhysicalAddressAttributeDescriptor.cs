/*
 * Describes an attribute holding a PhysicalAddress (a network hardware address), serialized by
 * PhysicalAddressSerializer.
 */
using System.Net.NetworkInformation;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Base.Data.Serialization;

namespace Torverex.Devices.Configuration.Descriptors
{
    public sealed class PhysicalAddressAttributeDescriptor : AttributeDescriptor<PhysicalAddress>, IPhysicalAddressAttributeDescriptor
    {
        /// <summary>
        /// The initial value is passed unchanged to the base class together with the shared
        /// serializer instance.
        /// </summary>
        public PhysicalAddressAttributeDescriptor(string identifier, string description, PhysicalAddress initialValue)
            : base(identifier, description, initialValue, PhysicalAddressSerializer.Instance)
        {
        }

        #region IPhysicalAddressAttributeDescriptor Members

        /// <summary>
        /// AttributedElement calls this while building an element and adds the returned
        /// PhysicalAddressAttribute to that element's attribute list.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new PhysicalAddressAttribute(owner, this);
        }

        #endregion
    }
}
