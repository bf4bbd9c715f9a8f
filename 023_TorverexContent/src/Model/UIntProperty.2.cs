namespace Torverex.Content.Model;

/// <summary>
/// Describes a property containing a <see cref="ValueTypePropertyType{T}"/>.
/// </summary>
internal static class UIntProperty
{
    /// <summary>
    /// Singleton that defines the property type.
    /// </summary>
    public static readonly ValueTypePropertyType<uint> Type = UIntPropertyType.Instance;
}
