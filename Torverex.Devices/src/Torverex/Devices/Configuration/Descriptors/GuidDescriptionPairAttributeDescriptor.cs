/*
 * Describes an attribute whose value is a GuidDescriptionPair, stored through
 * GuidDescriptionPairSerializer.
 */
using Torverex.Base.Data;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Base.Data.Serialization;

namespace Torverex.Devices.Configuration.Descriptors
{
    public class GuidDescriptionPairAttributeDescriptor : AttributeDescriptor<GuidDescriptionPair>
    {
        /// <summary>
        /// initialValue becomes the descriptor's initial value, which
        /// AttributedElement.GetAttributeValueOrDefault returns for an element that lacks this
        /// attribute.
        /// </summary>
        public GuidDescriptionPairAttributeDescriptor(string identifier, string description, GuidDescriptionPair initialValue)
            : base(identifier, description, initialValue, Torverex.Base.Data.Serialization.GuidDescriptionPairSerializer.Instance)
        {

        }

        /// <summary>
        /// Returns a new GuidDescriptionPairAttribute bound to the owner and this descriptor each
        /// time an element builds its attributes.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new GuidDescriptionPairAttribute(owner, this);
        }

    }
}
