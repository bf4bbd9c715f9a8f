namespace Torverex.Content.Model;

/// <summary>
/// Describes a property containing a <see cref="ValueTypePropertyType{T}"/>.
/// </summary>
internal static class UShortProperty
{
    /// <summary>
    /// Singleton that defines the property type.
    /// </summary>
    public static readonly ValueTypePropertyType<ushort> Type = UShortPropertyType.Instance;
}
