
namespace Torverex.Content.Model;

/// <summary>
/// Special global constants regarding Long Properties
/// </summary>
public static class LongProperty
{
    /// <summary>
    /// Gets a <see cref="ValueTypePropertyType{TValue}"/> with this <see cref="long"/> as value type.
    /// </summary>
    public static readonly ValueTypePropertyType<long> Type = LongPropertyType.Instance;
}
