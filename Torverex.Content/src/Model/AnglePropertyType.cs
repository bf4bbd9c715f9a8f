/*
 * Singleton property type named "Angle" that stores Double values with DoubleSerializer and
 * creates AngleDesignTimeProperty or AngleRuntimeProperty objects for a given owner and
 * descriptor.
 */
using Torverex.Base.Data.Serialization;
using System;

namespace Torverex.Content.Model
{
    sealed class AnglePropertyType : ValueTypePropertyType<Double>
    {
        public static readonly AnglePropertyType Instance = new AnglePropertyType();

        /// <summary>
        /// The private constructor keeps Instance the only AnglePropertyType.
        /// </summary>
        private AnglePropertyType()
            : base("Angle", DoubleSerializer.Instance)
        {
        }

        protected override DesignTimeProperty<Double> CreateDesignTimeInstance
                (DesignTimeContentObject owner, ContentObjectPropertyDescriptor<Double, Double> description)
        { return new AngleDesignTimeProperty(owner, description); }

        protected override RuntimeProperty<Double> CreateRuntimeInstance
                (RuntimeContentObject owner, ContentObjectPropertyDescriptor<Double, Double> description)
        { return new AngleRuntimeProperty(owner, description); }
    }
}
