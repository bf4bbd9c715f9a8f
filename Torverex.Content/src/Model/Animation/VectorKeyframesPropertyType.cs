/*
 * Collection property type for vector keyframes, which are long-keyed double pairs. Its
 * design-time instances are VectorKeyframesDesignTimeProperty objects, which do the saving and
 * loading.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model.Animation
{
    internal sealed class VectorKeyframesPropertyType : CollectionPropertyType<KeyValuePair<long, double>>
    {
        /// <summary>
        /// Shared instance named "Vector Keyframes"; VectorKeyframesProperty.Type points to it.
        /// </summary>
        public static readonly VectorKeyframesPropertyType Instance =
            new VectorKeyframesPropertyType("Vector Keyframes");

        public VectorKeyframesPropertyType(string name) : base(name) {}


        #region Methods

        protected override DesignTimeProperty<CollectionPropertyValue<KeyValuePair<long, double>>> CreateDesignTimeInstance(
            DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, double>>, CollectionPropertyValue<KeyValuePair<long, double>>> description)
        {
            return new VectorKeyframesDesignTimeProperty(owner, description);
        }

        #endregion 
    }
}
