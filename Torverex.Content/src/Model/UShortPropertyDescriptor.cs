/*
 * Describes a ushort property on a content object, binding its name, access, initial value,
 * description and category to UShortProperty.Type.
 */
namespace Torverex.Content.Model;

internal sealed class UShortPropertyDescriptor : ValueTypePropertyDescriptor<ushort>
{
    /// <summary>
    /// Takes separate identifier and display name; an omitted initial value is 0.
    /// </summary>
    public UShortPropertyDescriptor(
        string identifier,
        string displayName,
        ContentObjectPropertyAccess access,
        ushort initialValue = 0,
        string description = null,
        string category = null)
        : base(identifier, displayName, UShortProperty.Type, initialValue, access, description, category)
    {
    }

    /// <summary>
    /// Takes a single name instead of identifier and display name; the initial value again defaults
    /// to 0.
    /// </summary>
    public UShortPropertyDescriptor(
        string name,
        ContentObjectPropertyAccess access,
        ushort initialValue = 0,
        string description = null,
        string category = null)
        : base(name, UShortProperty.Type, initialValue, access, description, category)
    {
    }
}
