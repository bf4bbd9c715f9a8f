using System;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Base.Data.Serialization;

namespace Torverex.Devices.Configuration.Descriptors
{
    /// <summary>
    /// The descriptor for an enum attribute. SaveAsInt is get-only and is not set here, so it keeps
    /// its default of false.
    /// </summary>
    public sealed class EnumAttributeDescriptor<TEnumType> : AttributeDescriptor<TEnumType>, IEnumAttributeDescriptor<TEnumType> where TEnumType : struct, IConvertible
    {
        #region IEnumAttributeDescriptor<TEnumType> Members

        public bool SaveAsInt { get; }

        /// <summary>
        /// Each owner gets its own accessor, built from this descriptor.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new EnumAttribute<TEnumType>(owner, this);
        }

        #endregion
    }
}
