/*
 * Describes a collection-of-RgbwColor property, typed as RgbwColorCollectionProperty.Type in both
 * constructors. The first constructor takes a separate identifier and display name, the second
 * takes a single name.
 */
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects
{
    public sealed class RgbwColorCollectionPropertyDescriptor : ValueTypePropertyDescriptor<CollectionPropertyValue<RgbwColor>>
    {
        /// <summary>
        /// initialValue defaults to null, and the base call reorders the arguments so the type
        /// comes before initialValue and access.
        /// </summary>
        public RgbwColorCollectionPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, CollectionPropertyValue<RgbwColor> initialValue = null, string description = null, string category = null) : base(identifier, displayName, RgbwColorCollectionProperty.Type, initialValue, access, description, category)
        {
        }
        public RgbwColorCollectionPropertyDescriptor(string name, ContentObjectPropertyAccess access, CollectionPropertyValue<RgbwColor> initialValue = null, string description = null, string category = null) : base(name, RgbwColorCollectionProperty.Type, initialValue, access, description, category)
        {
        }
    }
}
