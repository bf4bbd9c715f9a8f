/*
 * Collection property type for double keyframes, which are long-keyed double pairs. Its
 * design-time instances are DoubleKeyframesDesignTimeProperty objects, which save with round-trip
 * formatting.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model.Animation
{
    internal sealed class DoubleKeyframesPropertyType : CollectionPropertyType<KeyValuePair<long, double>>
    {
        /// <summary>
        /// Shared instance named "Double Keyframes"; DoubleKeyframesProperty.Type points to it.
        /// </summary>
        public static readonly DoubleKeyframesPropertyType Instance = new DoubleKeyframesPropertyType("Double Keyframes");

        public DoubleKeyframesPropertyType(string name) : base(name) {}


        #region Methods

        protected override DesignTimeProperty<CollectionPropertyValue<KeyValuePair<long, double>>> CreateDesignTimeInstance(
            DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, double>>, CollectionPropertyValue<KeyValuePair<long, double>>> description)
        {
            return new DoubleKeyframesDesignTimeProperty(owner, description);
        }

        #endregion 
    }
}
