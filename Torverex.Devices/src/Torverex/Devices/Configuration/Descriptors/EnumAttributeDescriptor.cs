/*
 * Describes an enum-valued attribute and picks how its value is serialized: the name-based
 * EnumSerializer by default, or EnumIntSerializer when saveAsInt is true.
 */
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
    /// The descriptor for an enum attribute; with SaveAsInt the value is stored as its number,
    /// otherwise as its name.
    /// </summary>
    public sealed class EnumAttributeDescriptor<TEnumType> : AttributeDescriptor<TEnumType>, IEnumAttributeDescriptor<TEnumType> where TEnumType : struct, IConvertible
    {
        /// <summary>
        /// Delegates with saveAsInt false, so this overload always stores the enum by name.
        /// </summary>
        public EnumAttributeDescriptor(string identifier, string description, TEnumType defaultValue)
            : this(identifier, description, defaultValue, false)
        {
        }

        /// <summary>
        /// The cast gives both arms of the conditional a common type, since the two serializer
        /// instances have different types. The serializer is chosen once here, and SaveAsInt only
        /// reports that choice.
        /// </summary>
        public EnumAttributeDescriptor(string identifier, string description, TEnumType defaultValue, bool saveAsInt)
            : base(identifier, description, defaultValue, saveAsInt ? (IValueTypeSerializer<TEnumType>)EnumIntSerializer<TEnumType>.Instance : EnumSerializer<TEnumType>.Instance)
        {
            SaveAsInt = saveAsInt;
        }

        #region IEnumAttributeDescriptor<TEnumType> Members

        public bool SaveAsInt { get; }

        /// <summary>
        /// AttributedElement calls this once per element during construction to create that
        /// element's own accessor for this descriptor.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new Torverex.Devices.Configuration.Accessors.EnumAttributeAccessor<TEnumType>(owner, this);
        }

        #endregion
    }
}
