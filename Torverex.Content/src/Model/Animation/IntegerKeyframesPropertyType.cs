/*
 * Collection property type for integer keyframes, which are long-keyed int pairs. Its design-time
 * instances are IntegerKeyframesDesignTimeProperty objects, which do the saving and loading.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model.Animation
{
    internal sealed class IntegerKeyframesPropertyType : CollectionPropertyType<KeyValuePair<long, int>>
    {
        /// <summary>
        /// Shared instance named "Integer Keyframes"; IntegerKeyframesProperty.Type points to it.
        /// </summary>
        public static readonly IntegerKeyframesPropertyType Instance = new IntegerKeyframesPropertyType("Integer Keyframes");

        public IntegerKeyframesPropertyType(string name) : base(name) {}


        #region Methods

        protected override DesignTimeProperty<CollectionPropertyValue<KeyValuePair<long, int>>> CreateDesignTimeInstance(
            DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, int>>, CollectionPropertyValue<KeyValuePair<long, int>>> description)
        {
            return new IntegerKeyframesDesignTimeProperty(owner, description);
        }

        #endregion 
    }
}
