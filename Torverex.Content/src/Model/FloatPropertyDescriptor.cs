namespace Torverex.Content.Model
{
    /// <summary>
    /// Describes a float property (the value type descriptor for a float).
    /// </summary>
    public sealed class FloatPropertyDescriptor : ValueTypePropertyDescriptor<float>
    {
        /// <summary>
        /// Creates a <see cref="FloatPropertyDescriptor"/> whose identifier is specified by <paramref name="identifier"/>, whose display name is specified by <paramref name="displayName"/> and whose access is specified by <paramref name="access"/>, whose initial value is specified by <paramref name="initialValue"/> and whose description is specified by <paramref name="description"/> and whose category is specified by <paramref name="category"/>.
        /// </summary>
        public FloatPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, float initialValue = default(float), string description = null, string category = null) 
            : base(identifier, displayName, FloatProperty.Type, initialValue, access, description, category)
        {
        }

        /// <summary>
        /// A temporary constructor acts like <c>FloatPropertyDescriptor(identifier, displayName)</c>.
        /// </summary>
        public FloatPropertyDescriptor(string name, ContentObjectPropertyAccess access, float initialValue = default(float), string description = null, string category = null) 
            : base(name, FloatProperty.Type, initialValue, access, description, category)
        {
        }
    }
}
