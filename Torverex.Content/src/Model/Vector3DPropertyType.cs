/*
 * Provides the Vector3D property type as one shared instance named "Vector3D" that serializes
 * through Vector3DSerializer.Instance. It creates the per-object property holders: a
 * Vector3DDesignTimeProperty for design-time owners and a Vector3DRuntimeProperty for runtime
 * owners.
 */
using Torverex.Base.Data.Serialization;
using Torverex.Scripting.Compatibility;


namespace Torverex.Content.Model
{
    internal sealed class Vector3DPropertyType : ValueTypePropertyType<Vector3D>
    {
        public static readonly Vector3DPropertyType Instance = new Vector3DPropertyType();

        /// <summary>
        /// The constructor is private, so Instance is the only object of this type.
        /// </summary>
        private Vector3DPropertyType()
            : base("Vector3D", Vector3DSerializer.Instance)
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

    /// <summary>
    /// Runtime holder of a Vector3D property value.
    /// </summary>
    internal sealed class Vector3DRuntimeProperty : RuntimeProperty<Vector3D>
    {
        /// <summary>
        /// The holder starts from the descriptor's initial value, for example the zero vector when
        /// the descriptor kept its default.
        /// </summary>
        public Vector3DRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<Vector3D, Vector3D> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
