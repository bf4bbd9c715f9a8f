using System;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Describes an enum property (the value type descriptor for an enum).
    /// </summary>
    public sealed class EnumPropertyDescriptor<TEnumType> : ValueTypePropertyDescriptor<TEnumType> 
        where TEnumType : struct, IConvertible
    {
        /// <summary>
        /// Creates a value type property descriptor for a custom object with the <see cref="EnumPropertyType{TEnumType}"/> whose identifier is specified by <paramref name="identifier"/>, whose display name is specified by <paramref name="displayName"/>, whose access is specified by <paramref name="access"/>, <paramref name="type"/> is for the class, whose initial value is specified by <paramref name="initialValue"/> and whose description is specified by <paramref name="description"/> and whose category is specified by <paramref name="category"/>.
        /// </summary>
        public EnumPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, EnumPropertyType<TEnumType> type, TEnumType initialValue = default(TEnumType), string description = null, string category = null)
            : base(identifier, displayName, type, initialValue, access, description, category)
        {
        }

        /// <summary>
        /// Legacy constructor.
        /// </summary>
        public EnumPropertyDescriptor(string name, ContentObjectPropertyAccess access, EnumPropertyType<TEnumType> type, TEnumType initialValue = default(TEnumType), string description = null, string category = null)
            : base(name, type, initialValue, access, description, category)
        {
        }
    }
}
