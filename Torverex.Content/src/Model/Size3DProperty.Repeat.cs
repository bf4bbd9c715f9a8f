namespace Torverex.Content.Model;

/// <summary>
/// Describes a property containing a <see cref="ValueTypePropertyType{T}"/>.
/// </summary>
internal static class Size3DProperty
{
    /// <summary>
    /// Singleton that defines the property type.
    /// </summary>
    public static readonly ValueTypePropertyType<Torverex.Scripting.Compatibility.Size3D> Type = Size3DPropertyType.Instance;
}
