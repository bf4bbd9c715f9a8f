/*
 * Defines the UInt property type: it persists values through UIntSerializer and builds the
 * design-time or runtime uint property for an owner and descriptor.
 */
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model;

internal sealed class UIntPropertyType : ValueTypePropertyType<uint>
{
    /// <summary>
    /// Sole instance, since the constructor is private.
    /// </summary>
    public static readonly UIntPropertyType Instance = new UIntPropertyType();

    private UIntPropertyType()
        : base("UInt", UIntSerializer.Instance)
    {
    }

    protected override DesignTimeProperty<uint> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<uint, uint> description)
    {
        return new UIntDesignTimeProperty(owner, description);
    }

    protected override RuntimeProperty<uint> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<uint, uint> description)
    {
        return new UIntRuntimeProperty(owner, description);
    }
}
