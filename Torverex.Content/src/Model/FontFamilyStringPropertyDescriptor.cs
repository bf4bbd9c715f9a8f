namespace Torverex.Content.Model
{
    /// <summary>
    /// Describes a font family string property (the value type descriptor for a font family string).
    /// </summary>
    public sealed class FontFamilyStringPropertyDescriptor : ValueTypePropertyDescriptor<string>
    {
        /// <summary>
        /// Creates a <see cref="FontFamilyStringPropertyDescriptor"/> whose identifier is specified by <paramref name="identifier"/>, whose display name is specified by <paramref name="displayName"/> and whose access is specified by <paramref name="access"/>, whose initial value is specified by <paramref name="initialValue"/> and whose description is specified by <paramref name="description"/> and whose category is specified by <paramref name="category"/>.
        /// </summary>
        public FontFamilyStringPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, string initialValue = default(string), string description = null, string category = null)
            : base(identifier, displayName, FontFamilyStringProperty.Type, initialValue, access, description, category)
        {
        }

        /// <summary>
        /// A temporary constructor acts like <c>FontFamilyStringPropertyDescriptor(identifier, displayName)</c>.
        /// </summary>
        public FontFamilyStringPropertyDescriptor(string name, ContentObjectPropertyAccess access, string initialValue = default(string), string description = null, string category = null)
            : base(name, FontFamilyStringProperty.Type, initialValue, access, description, category)
        {
        }
    }
}
