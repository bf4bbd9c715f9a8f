/*
 * Converts integer keyframe values to and from invariant-culture text for the shared keyframe
 * persistence in GenericAnimationStepsDesignTimeProperty.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Torverex.Content.Model.Animation
{
    internal sealed class IntegerKeyframesDesignTimeProperty : GenericAnimationStepsDesignTimeProperty<int>
    {
        public IntegerKeyframesDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, int>>, CollectionPropertyValue<KeyValuePair<long, int>>> description)
            : base(owner, description)
        {
        }

        #region Methods

        protected override bool GetPersistentAnimationValue(int value, out string result)
        {
            result = value.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        protected override bool ReadPersistentAnimationValue(string value, out int result)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Empty or null text loads as 0 and counts as success.
                result = 0;
                return true;
            }

            // Only whitespace and a sign are allowed around the digits, so "1,000", "1.5" and
            // values beyond the int range fail the load.
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }

        #endregion
    }
}
