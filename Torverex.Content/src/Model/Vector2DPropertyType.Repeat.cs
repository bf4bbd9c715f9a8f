/*
 * Defines the Vector 2D property type: it persists single Vector2D values through
 * Vector2DSerializer and builds the design-time or runtime property for an owner and descriptor.
 */
using Torverex.Base.Data.Serialization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model;

internal sealed class Vector2DPropertyType : ValueTypePropertyType<Vector2D>
{
    /// <summary>
    /// Sole instance, since the constructor is private.
    /// </summary>
    public static readonly Vector2DPropertyType Instance = new Vector2DPropertyType();

    private Vector2DPropertyType()
        : base("Vector 2D", Vector2DSerializer.Instance)
    {
    }

    protected override DesignTimeProperty<Vector2D> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<Vector2D, Vector2D> description)
    {
        return new Vector2DDesignTimeProperty(owner, description);
    }

    protected override RuntimeProperty<Vector2D> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<Vector2D, Vector2D> description)
    {
        return new Vector2DRuntimeProperty(owner, description);
    }
}
