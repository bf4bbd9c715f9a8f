/*
 * Singleton property type for float values, serialized through FloatSerializer. It acts as the
 * factory for the float property classes below: its two overrides pair each owner with a
 * descriptor and return the design-time or runtime instance.
 */
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
    internal sealed class FloatPropertyType : ValueTypePropertyType<float>
    {
        /// <summary>
        /// With the constructor private, this is the only instance.
        /// </summary>
        public static readonly FloatPropertyType Instance = new FloatPropertyType();

        private FloatPropertyType()
            : base("FloatPropertyType", FloatSerializer.Instance)
        {
        }

        protected override DesignTimeProperty<float> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<float, float> description)
        {
            return new DesignTimeFloatProperty(owner, description);
        }

        protected override RuntimeProperty<float> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<float, float> description)
        {
            return new RuntimeFloatProperty(owner, description);
        }
    }

    /// <summary>
    /// Both float instance classes start from description.InitialValue, which
    /// FloatPropertyDescriptor defaults to 0 when no value is given.
    /// </summary>
    internal sealed class DesignTimeFloatProperty : DesignTimeProperty<float>
    {
        internal DesignTimeFloatProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<float, float> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }

    internal sealed class RuntimeFloatProperty : RuntimeProperty<float>
    {
        public RuntimeFloatProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<float, float> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
