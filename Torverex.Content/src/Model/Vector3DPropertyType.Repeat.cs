/*
 * Defines the Vector 3D property type: it persists single Vector3D values through
 * Vector3DSerializer and builds the design-time or runtime property for an owner and descriptor.
 */
using Torverex.Base.Data.Serialization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model;

internal sealed class Vector3DPropertyType : ValueTypePropertyType<Vector3D>
{
    /// <summary>
    /// Sole instance, since the constructor is private.
    /// </summary>
    public static readonly Vector3DPropertyType Instance = new Vector3DPropertyType();

    private Vector3DPropertyType()
        : base("Vector 3D", Vector3DSerializer.Instance)
    {
    }

    protected override DesignTimeProperty<Vector3D> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<Vector3D, Vector3D> description)
    {
        return new Vector3DDesignTimeProperty(owner, description);
    }

    protected override RuntimeProperty<Vector3D> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<Vector3D, Vector3D> description)
    {
        return new Vector3DRuntimeProperty(owner, description);
    }
}
