/*
 * Describes a Size3D property on a content object, binding its identifier, access, initial value,
 * description and category to the shared Size 3D property type.
 */
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model;

internal sealed class Size3DPropertyDescriptor : ValueTypePropertyDescriptor<Size3D>
{
    /// <summary>
    /// Takes separate identifier and display name; both overloads pass Size3DProperty.Type, so
    /// instances come from Size3DPropertyType.
    /// </summary>
    public Size3DPropertyDescriptor(
        string identifier,
        string displayName,
        ContentObjectPropertyAccess access,
        Size3D initialValue = default,
        string description = null,
        string category = null)
        : base(identifier, displayName, Size3DProperty.Type, initialValue, access, description, category)
    {
    }

    /// <summary>
    /// Takes a single name instead of identifier and display name; an omitted initial value becomes
    /// default(Size3D).
    /// </summary>
    public Size3DPropertyDescriptor(
        string name,
        ContentObjectPropertyAccess access,
        Size3D initialValue = default,
        string description = null,
        string category = null)
        : base(name, Size3DProperty.Type, initialValue, access, description, category)
    {
    }
}
