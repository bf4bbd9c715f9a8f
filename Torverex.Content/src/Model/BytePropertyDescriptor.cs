/*
 * Descriptor for byte-valued properties, always bound to ByteProperty.Type, with zero as the
 * default initial value.
 */
namespace Torverex.Content.Model
{
    sealed class BytePropertyDescriptor
        : ValueTypePropertyDescriptor<byte>
    {
        public BytePropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, byte initialValue = 0, string description = null, string category = null)
            : base(identifier, displayName, ByteProperty.Type, initialValue, access, description, category) { }

        /// <summary>
        /// Overload that takes one name instead of a separate identifier and display name; the base
        /// class decides how that name is used.
        /// </summary>
        public BytePropertyDescriptor(string name, ContentObjectPropertyAccess access, byte initialValue = 0, string description = null, string category = null)
            : base(name, ByteProperty.Type, initialValue, access, description, category) { }
    }
}
