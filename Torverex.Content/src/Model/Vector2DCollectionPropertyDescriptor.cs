/*
 * Describes a property whose value is a collection of Vector2D, tied to the shared 2D Vector
 * Collection property type.
 */
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model;

internal sealed class Vector2DCollectionPropertyDescriptor :
	ValueTypePropertyDescriptor<CollectionPropertyValue<Vector2D>>
{
    /// <summary>
    /// Takes separate identifier and display name; when no initial collection is given, null is
    /// passed to the base descriptor.
    /// </summary>
    public Vector2DCollectionPropertyDescriptor(
        string identifier,
        string displayName,
        ContentObjectPropertyAccess access,
        CollectionPropertyValue<Vector2D> initialValue = null,
        string description = null,
        string category = null)
        : base(identifier, displayName, Vector2DCollectionProperty.Type, initialValue, access, description, category)
    {
    }

    /// <summary>
    /// Takes a single name instead of identifier and display name, with the same null default for
    /// the initial collection.
    /// </summary>
    public Vector2DCollectionPropertyDescriptor(
        string name,
        ContentObjectPropertyAccess access,
        CollectionPropertyValue<Vector2D> initialValue = null,
        string description = null,
        string category = null)
        : base(name, Vector2DCollectionProperty.Type, initialValue, access, description, category)
    {
    }
}
