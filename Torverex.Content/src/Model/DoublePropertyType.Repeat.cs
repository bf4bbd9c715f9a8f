/*
 * Singleton property type named "Double" that creates DoubleDesignTimeProperty or
 * DoubleRuntimeProperty objects; it uses the same DoubleSerializer as the Angle type but remains a
 * separate type.
 */
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
    sealed class DoublePropertyType : ValueTypePropertyType<double>
    {
        public static readonly DoublePropertyType Instance = new DoublePropertyType();

        /// <summary>
        /// The private constructor keeps Instance the only DoublePropertyType.
        /// </summary>
        private DoublePropertyType()
            : base("Double", DoubleSerializer.Instance)
        {
        }

        protected override DesignTimeProperty<double> CreateDesignTimeInstance
                (DesignTimeContentObject owner, ContentObjectPropertyDescriptor<double, double> description)
        { return new DoubleDesignTimeProperty(owner, description); }

        protected override RuntimeProperty<double> CreateRuntimeInstance
                (RuntimeContentObject owner, ContentObjectPropertyDescriptor<double, double> description)
        { return new DoubleRuntimeProperty(owner, description); }
    }
}
