/*
 * Collection property type for boolean keyframes, which are long-keyed bool pairs. Its design-time
 * instances are BoolKeyframesDesignTimeProperty objects, which do the saving and loading.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model.Animation
{
    internal sealed class BoolKeyframesPropertyType : CollectionPropertyType<KeyValuePair<long, bool>>
    {
        #region Constructors and Destructors

        public BoolKeyframesPropertyType(string name)
            : base(name) {}

        #endregion

        #region Methods

        protected override DesignTimeProperty<CollectionPropertyValue<KeyValuePair<long, bool>>> CreateDesignTimeInstance(
            DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, bool>>, CollectionPropertyValue<KeyValuePair<long, bool>>> description)
        {
            return new BoolKeyframesDesignTimeProperty(owner, description);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Shared instance named "Boolean Keyframes"; BoolKeyframesProperty.Type points to it.
        /// </summary>
        public static readonly BoolKeyframesPropertyType Instance = new BoolKeyframesPropertyType("Boolean Keyframes");

        #endregion
    }
}
