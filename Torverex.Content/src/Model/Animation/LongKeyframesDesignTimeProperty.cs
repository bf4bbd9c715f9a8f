/*
 * Converts long keyframe values to and from invariant-culture text for the shared keyframe
 * persistence in GenericAnimationStepsDesignTimeProperty.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Torverex.Content.Model.Animation
{
    internal sealed class LongKeyframesDesignTimeProperty : GenericAnimationStepsDesignTimeProperty<long>
    {
        public LongKeyframesDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, long>>, CollectionPropertyValue<KeyValuePair<long, long>>> description)
            : base(owner, description)
        {
        }

        #region Methods

        protected override bool GetPersistentAnimationValue(long value, out string result)
        {
            result = value.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        protected override bool ReadPersistentAnimationValue(string value, out long result)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Empty or null text loads as 0 and counts as success.
                result = 0L;
                return true;
            }

            // Only whitespace and a sign are allowed around the digits, so "1,000", "1.5" and
            // values beyond the long range fail the load.
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }

        #endregion
    }
}
