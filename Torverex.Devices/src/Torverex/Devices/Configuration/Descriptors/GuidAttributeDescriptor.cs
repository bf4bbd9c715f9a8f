/*
 * Describes a Guid-valued attribute serialized by GuidSerializer; AttributedElement keeps one
 * shared instance of it for the ID attribute of every element.
 */
using Torverex.Base.Data;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Base.Data.Serialization;

namespace Torverex.Devices.Configuration.Descriptors
{
    public sealed class GuidAttributeDescriptor : AttributeDescriptor<System.Guid>, IGuidAttributeDescriptor
    {
        public GuidAttributeDescriptor(string name, string description, System.Guid defaultValue)
            : base(name, description, defaultValue, GuidSerializer.Instance)
        {
        }

        #region IGuidAttributeDescriptor Members

        /// <summary>
        /// Each call returns a new accessor for the given owner, so elements sharing this
        /// descriptor each get a separate accessor.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new Torverex.Devices.Configuration.Accessors.GuidAttributeAccessor(owner, this);
        }

        #endregion
    }
}
