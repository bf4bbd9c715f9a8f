/*
 * Singleton property type named "Double[]" that serializes arrays with DoubleArraySerializer and
 * creates DoubleArrayDesignTimeProperty or DoubleArrayRuntimeProperty objects for a given owner
 * and descriptor.
 */
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
    sealed class DoubleArrayPropertyType : ValueTypePropertyType<double[]>
    {
        public static readonly DoubleArrayPropertyType Instance = new DoubleArrayPropertyType();

        /// <summary>
        /// Private, so Instance, which DoubleArrayProperty.Type also exposes, stays the only
        /// DoubleArrayPropertyType.
        /// </summary>
        private DoubleArrayPropertyType()
            : base("Double[]", DoubleArraySerializer.Instance)
        {
        }

        protected override DesignTimeProperty<double[]> CreateDesignTimeInstance
                (DesignTimeContentObject owner, ContentObjectPropertyDescriptor<double[], double[]> description)
        { return new DoubleArrayDesignTimeProperty(owner, description); }

        protected override RuntimeProperty<double[]> CreateRuntimeInstance
                (RuntimeContentObject owner, ContentObjectPropertyDescriptor<double[], double[]> description)
        { return new DoubleArrayRuntimeProperty(owner, description); }
    }
}
