/*
 * Defines the ULong property type: it persists values through ULongSerializer and builds the
 * design-time or runtime ulong property for an owner and descriptor.
 */
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model;

internal sealed class ULongPropertyType : ValueTypePropertyType<ulong>
{
    /// <summary>
    /// Sole instance, since the constructor is private; descriptors share this one object.
    /// </summary>
    public static readonly ULongPropertyType Instance = new ULongPropertyType();

    private ULongPropertyType()
        : base("ULong", ULongSerializer.Instance)
    {
    }

    protected override DesignTimeProperty<ulong> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<ulong, ulong> description)
    {
        return new ULongDesignTimeProperty(owner, description);
    }

    protected override RuntimeProperty<ulong> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<ulong, ulong> description)
    {
        return new ULongRuntimeProperty(owner, description);
    }
}
