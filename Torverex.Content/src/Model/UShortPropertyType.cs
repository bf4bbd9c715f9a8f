/*
 * Defines the UShort property type: it persists values through UShortSerializer and builds the
 * design-time or runtime ushort property for an owner and descriptor.
 */
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model;

internal sealed class UShortPropertyType : ValueTypePropertyType<ushort>
{
    /// <summary>
    /// Sole instance, since the constructor is private; every ushort descriptor is meant to share
    /// it.
    /// </summary>
    public static readonly UShortPropertyType Instance = new UShortPropertyType();

    private UShortPropertyType()
        : base("UShort", UShortSerializer.Instance)
    {
    }

    protected override DesignTimeProperty<ushort> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<ushort, ushort> description)
    {
        return new UShortDesignTimeProperty(owner, description);
    }

    protected override RuntimeProperty<ushort> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<ushort, ushort> description)
    {
        return new UShortRuntimeProperty(owner, description);
    }
}
