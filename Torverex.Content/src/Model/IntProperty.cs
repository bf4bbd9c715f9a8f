
namespace Torverex.Content.Model;

/// <summary>
/// Special global constants regarding Integer Properties
/// </summary>
public static class IntProperty
{
    /// <summary>
    /// Gets a <see cref="ValueTypePropertyType{TValue}"/> with this <see cref="int"/> as value type.
    /// </summary>
    public static readonly ValueTypePropertyType<int> Type = IntPropertyType.Instance;
}
