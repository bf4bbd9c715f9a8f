/*
 * Defines the 2D Thickness property type: it pairs the display name with Thickness2DSerializer
 * and, on request, builds the design-time or runtime Thickness2D property for an owner and
 * descriptor.
 */
using Torverex.Base.Data.Serialization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model;

internal sealed class Thickness2DPropertyType : ValueTypePropertyType<Thickness2D>
{
    /// <summary>
    /// Sole instance, since the constructor is private; each Thickness2D property descriptor is
    /// meant to share this object.
    /// </summary>
    public static readonly Thickness2DPropertyType Instance = new Thickness2DPropertyType();

    private Thickness2DPropertyType()
        : base("2D Thickness", Thickness2DSerializer.Instance)
    {
    }

    protected override DesignTimeProperty<Thickness2D> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<Thickness2D, Thickness2D> description)
    {
        return new Thickness2DDesignTimeProperty(owner, description);
    }

    protected override RuntimeProperty<Thickness2D> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<Thickness2D, Thickness2D> description)
    {
        return new Thickness2DRuntimeProperty(owner, description);
    }
}
