/*
 * Describes a ulong property on a content object, binding its name, access, initial value,
 * description and category to ULongProperty.Type.
 */
namespace Torverex.Content.Model;

internal sealed class ULongPropertyDescriptor : ValueTypePropertyDescriptor<ulong>
{
    /// <summary>
    /// Takes separate identifier and display name; an omitted initial value is 0.
    /// </summary>
    public ULongPropertyDescriptor(
        string identifier,
        string displayName,
        ContentObjectPropertyAccess access,
        ulong initialValue = 0UL,
        string description = null,
        string category = null)
        : base(identifier, displayName, ULongProperty.Type, initialValue, access, description, category)
    {
    }

    /// <summary>
    /// Takes a single name instead of identifier and display name; the initial value again defaults
    /// to 0.
    /// </summary>
    public ULongPropertyDescriptor(
        string name,
        ContentObjectPropertyAccess access,
        ulong initialValue = 0UL,
        string description = null,
        string category = null)
        : base(name, ULongProperty.Type, initialValue, access, description, category)
    {
    }
}
