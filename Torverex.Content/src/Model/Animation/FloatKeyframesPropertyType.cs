/*
 * Collection property type for float keyframes, which are long-keyed float pairs. Its design-time
 * instances are FloatKeyframesDesignTimeProperty objects, which do the saving and loading.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model.Animation
{
    internal sealed class FloatKeyframesPropertyType : CollectionPropertyType<KeyValuePair<long, float>>
    {
        /// <summary>
        /// Shared instance named "Single Keyframes"; FloatKeyframesProperty.Type points to it.
        /// </summary>
        public static readonly FloatKeyframesPropertyType Instance = new FloatKeyframesPropertyType("Single Keyframes");

        public FloatKeyframesPropertyType(string name) : base(name) {}


        #region Methods

        protected override DesignTimeProperty<CollectionPropertyValue<KeyValuePair<long, float>>> CreateDesignTimeInstance(
            DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, float>>, CollectionPropertyValue<KeyValuePair<long, float>>> description)
        {
            return new FloatKeyframesDesignTimeProperty(owner, description);
        }

        #endregion 
    }
}
