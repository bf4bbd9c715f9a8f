namespace Torverex.Content.Model;

/// <summary>
/// Describes a property containing a <see cref="ValueTypePropertyType{T}"/>.
/// </summary>
internal static class Vector3DCollectionProperty
{
    /// <summary>
    /// Singleton that defines the property type.
    /// </summary>
    public static readonly CollectionPropertyType<Torverex.Scripting.Compatibility.Vector3D> Type = Vector3DCollectionPropertyType.Instance;
}
