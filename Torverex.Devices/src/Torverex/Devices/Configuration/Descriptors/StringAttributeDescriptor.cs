/*
 * Describes a string attribute serialized by StringSerializer, with an optional maximum length.
 */
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Base.Data.Serialization;

namespace Torverex.Devices.Configuration.Descriptors
{
    public sealed class StringAttributeDescriptor : AttributeDescriptor<string>, IStringAttributeDescriptor
    {
        /// <summary>
        /// When a descriptor of this kind serves as an element type's name descriptor,
        /// AttributedElement.SetAttributeValue cuts longer names to MaxLength characters. For
        /// example, MaxLength 8 turns "Projector1" into "Projecto", while null leaves names whole.
        /// </summary>
        private readonly int? maxLength;

        public StringAttributeDescriptor(string identifier, string description, string initialValue, int? maxLength = null)
            : base(identifier, description, initialValue, StringSerializer.Instance)
        {
            this.maxLength = maxLength;
        }

        public int? MaxLength
        {
            get { return this.maxLength; }
        }

        #region IStringAttributeDescriptor Members

        /// <summary>
        /// Each element gets its own StringAttribute bound to this descriptor.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new StringAttribute(owner, this);
        }

        #endregion
    }
}
