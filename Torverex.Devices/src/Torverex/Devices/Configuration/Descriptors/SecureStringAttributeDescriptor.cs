/*
 * Describes an attribute holding a SecureString, serialized by SecureStringSerializer, with an
 * optional maximum length.
 */
using System.Security;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Base.Data.Serialization;

namespace Torverex.Devices.Configuration.Descriptors
{
    public sealed class SecureStringAttributeDescriptor : AttributeDescriptor<SecureString>, ISecureStringAttributeDescriptor
    {
        /// <summary>
        /// Defaults to null when the constructor argument is omitted.
        /// </summary>
        private readonly int? maxLength;

        /// <summary>
        /// The initial value arrives as a plain string and is turned into a SecureString once,
        /// here, by Torverex.Base.Utils.Security.ConvertToSecureString. That single object is what
        /// the descriptor passes to the base class as its initial value.
        /// </summary>
        public SecureStringAttributeDescriptor(string identifier, string description, string initialValue, int? maxLength = null)
            : base(identifier, description, Torverex.Base.Utils.Security.ConvertToSecureString(initialValue), SecureStringSerializer.Instance)
        {
            this.maxLength = maxLength;
        }

        public int? MaxLength
        {
            get { return this.maxLength; }
        }

        #region ISecureStringAttributeDescriptor Members

        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new SecureStringAttribute(owner, this);
        }

        #endregion
    }
}
