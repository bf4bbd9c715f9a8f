using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Describes a collection property of <see cref="HdrIntensity"/> items
    /// where each item contains an HDR intensity property value
    /// (the value type descriptor for a collection of HDR intensities).
    /// </summary>
    internal sealed class HdrIntensityCollectionPropertyDescriptor : ValueTypePropertyDescriptor<CollectionPropertyValue<HdrIntensity>>
    {
        /// <summary>
        /// Creates a value type property descriptor for a collection of HDR intensities with the description whose identifier is
        /// specified by <paramref name="identifier"/>, whose display name is specified by <paramref name="displayName"/>, whose access is specified by <paramref name="access"/>,
        /// whose initial value is specified by <paramref name="initialValue"/> and whose description is specified by <paramref name="description"/> and whose category is specified by <paramref name="category"/>.
        /// </summary>
        public HdrIntensityCollectionPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, CollectionPropertyValue<HdrIntensity> initialValue = null, string description = null, string category = null)
            : base(identifier, displayName, HdrIntensityCollectionProperty.Type, initialValue, access, description, category)
        {            
        }

        /// <summary>
        /// A temporary constructor acts like <c>HdrIntensityCollectionPropertyDescriptor(identifier, displayName)</c>.
        /// </summary>
        public HdrIntensityCollectionPropertyDescriptor(string name, ContentObjectPropertyAccess access, CollectionPropertyValue<HdrIntensity> initialValue = null, string description = null, string category = null)
            : base(name, HdrIntensityCollectionProperty.Type, initialValue, access, description, category)
        {
        }
    }
}
