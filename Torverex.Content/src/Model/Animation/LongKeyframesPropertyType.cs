/*
 * Collection property type for long keyframes, which are long-keyed long pairs. Its design-time
 * instances are LongKeyframesDesignTimeProperty objects, which do the saving and loading.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model.Animation
{
    internal sealed class LongKeyframesPropertyType : CollectionPropertyType<KeyValuePair<long, long>>
    {
        /// <summary>
        /// Shared instance named "Long Keyframes"; LongKeyframesProperty.Type points to it.
        /// </summary>
        public static readonly LongKeyframesPropertyType Instance = new LongKeyframesPropertyType("Long Keyframes");

        public LongKeyframesPropertyType(string name) : base(name) {}


        #region Methods

        protected override DesignTimeProperty<CollectionPropertyValue<KeyValuePair<long, long>>> CreateDesignTimeInstance(
            DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, long>>, CollectionPropertyValue<KeyValuePair<long, long>>> description)
        {
            return new LongKeyframesDesignTimeProperty(owner, description);
        }

        #endregion 
    }
}
