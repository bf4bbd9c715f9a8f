namespace Torverex.Content.Model;

/// <summary>
/// Describes a property containing a <see cref="ValueTypePropertyType{T}"/>.
/// </summary>
internal static class ULongProperty
{
    /// <summary>
    /// Singleton that defines the property type.
    /// </summary>
    public static readonly ValueTypePropertyType<ulong> Type = ULongPropertyType.Instance;
}
