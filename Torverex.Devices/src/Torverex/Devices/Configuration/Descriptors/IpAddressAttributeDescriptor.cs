/*
 * Describes an attribute holding an IPAddress, serialized by IpAddressSerializer.
 */
using System.Net;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Base.Data.Serialization;

namespace Torverex.Devices.Configuration.Descriptors
{
    public sealed class IpAddressAttributeDescriptor : AttributeDescriptor<IPAddress>, IIpAddressAttributeDescriptor
    {
        /// <summary>
        /// initialValue is an IPAddress reference passed straight to the base class, so a null
        /// initial value is not rejected here.
        /// </summary>
        public IpAddressAttributeDescriptor(string identifier, string description, IPAddress initialValue)
            : base(identifier, description, initialValue, IpAddressSerializer.Instance)
        {
        }

        #region IIpAddressAttributeDescriptor Members

        /// <summary>
        /// Gives each owning element a separate IpAddressAttribute when that element builds its
        /// attribute list.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new IpAddressAttribute(owner, this);
        }

        #endregion
    }
}
