using Torverex.Content.Model.Attributes;
using Torverex.Contracts.Internal.Data;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Defines the PropertyType that corresponds to the <see cref="StringEncoding"/> value type.
    /// </summary>
    public static class StringEncodingType
    {
        /// <summary>
        /// The <see cref="EnumPropertyType{T}"/> instance that represents the <see cref="StringEncoding"/> value type.
        /// </summary>
        public static readonly EnumPropertyType<StringEncoding> Type = new EnumPropertyType<StringEncoding>(Resources.StringEncodingPropertyType.Name);
    }
}
