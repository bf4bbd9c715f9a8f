/*
 * Collection property type for angle keyframes, which are lists of long-keyed double pairs. Its
 * design-time instances are AngleKeyframesDesignTimeProperty objects, which do the saving and
 * loading.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model.Animation
{
    internal sealed class AngleKeyframesPropertyType : CollectionPropertyType<KeyValuePair<long, double>>
    {
        /// <summary>
        /// Shared instance named "Angle Keyframes"; AngleKeyframesProperty.Type points to it.
        /// </summary>
        public static readonly AngleKeyframesPropertyType Instance = new AngleKeyframesPropertyType("Angle Keyframes");

        public AngleKeyframesPropertyType(string name) : base(name) {}

        #region Methods

        protected override DesignTimeProperty<CollectionPropertyValue<KeyValuePair<long, double>>> CreateDesignTimeInstance(
            DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, double>>, CollectionPropertyValue<KeyValuePair<long, double>>> description)
        {
            return new AngleKeyframesDesignTimeProperty(owner, description);
        }

        #endregion 
    }
}
