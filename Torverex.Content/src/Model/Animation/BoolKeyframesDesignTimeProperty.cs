/*
 * Converts boolean keyframe values to and from text for the shared keyframe persistence in
 * GenericAnimationStepsDesignTimeProperty.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Torverex.Content.Model.Animation
{
    internal sealed class BoolKeyframesDesignTimeProperty : GenericAnimationStepsDesignTimeProperty<bool>
    {
        #region Constructors and Destructors

        public BoolKeyframesDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, bool>>, CollectionPropertyValue<KeyValuePair<long, bool>>> description)
            : base(owner, description)
        {
        }

        #endregion

        #region Methods

        protected override bool GetPersistentAnimationValue(bool value, out string result)
        {
            // Writes "True" or "False".
            result = value.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        protected override bool ReadPersistentAnimationValue(string value, out bool result)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Empty or null text loads as true, unlike the numeric keyframe types, which
                // default to 0.
                result = true;
                return true;
            }

            // bool.TryParse ignores case and surrounding whitespace, so " false " loads. Any other
            // word fails the whole load.
            return bool.TryParse(value, out result);
        }

        #endregion
    }
}
