/*
 * A singleton float property type registered as "Float" with FloatSerializer. Its factory
 * overrides produce design-time or runtime float properties that start at the descriptor's initial
 * value.
 */
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
    internal sealed class FloatPropertyType : ValueTypePropertyType<float>
    {
        /// <summary>
        /// The constructor is private, so the static Instance is the only object of this type.
        /// </summary>
        private FloatPropertyType()
          : base("Float", FloatSerializer.Instance)
        {
        }


        protected override DesignTimeProperty<float> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<float, float> description)
        {
            return new FloatDesignTimeProperty(owner, description);
        }

        protected override RuntimeProperty<float> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<float, float> description)
        {
            return new FloatRuntimeProperty(owner, description);
        }

        public static readonly FloatPropertyType Instance = new FloatPropertyType();
    }
}
