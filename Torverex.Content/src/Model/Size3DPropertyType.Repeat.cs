/*
 * Defines the Size 3D property type: it pairs the display name with Size3DSerializer and, when
 * asked, builds the design-time or runtime property object for a given owner and descriptor.
 */
using Torverex.Base.Data.Serialization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model;

internal sealed class Size3DPropertyType : ValueTypePropertyType<Size3D>
{
    /// <summary>
    /// Sole instance, since the constructor is private; Size3DProperty.Type refers to this same
    /// object.
    /// </summary>
    public static readonly Size3DPropertyType Instance = new Size3DPropertyType();

    private Size3DPropertyType()
        : base("Size 3D", Size3DSerializer.Instance)
    {
    }

    protected override DesignTimeProperty<Size3D> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<Size3D, Size3D> description)
    {
        return new Size3DDesignTimeProperty(owner, description);
    }

    protected override RuntimeProperty<Size3D> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<Size3D, Size3D> description)
    {
        return new Size3DRuntimeProperty(owner, description);
    }
}
