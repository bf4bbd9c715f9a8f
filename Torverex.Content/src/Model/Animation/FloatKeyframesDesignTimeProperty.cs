/*
 * Converts float keyframe values to and from invariant-culture text for the shared keyframe
 * persistence in GenericAnimationStepsDesignTimeProperty.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Torverex.Content.Model.Animation
{
    internal sealed class FloatKeyframesDesignTimeProperty : GenericAnimationStepsDesignTimeProperty<float>
    {
        public FloatKeyframesDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, float>>, CollectionPropertyValue<KeyValuePair<long, float>>> description)
            : base(owner, description)
        {
        }

        #region Methods

        protected override bool GetPersistentAnimationValue(float value, out string result)
        {
            // "R" writes enough digits for the saved float to parse back to the same value.
            result = value.ToString("R", CultureInfo.InvariantCulture);
            return true;
        }

        protected override bool ReadPersistentAnimationValue(string value, out float result)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Empty or null text loads as 0 and counts as success.
                result = 0f;
                return true;
            }

            // Uses the same number styles as the double keyframe parsers, e.g. "2.5e-1" gives
            // 0.25. A false result fails the whole load.
            return float.TryParse(
                value,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign |
                NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                CultureInfo.InvariantCulture,
                out result);
        }

        #endregion
    }
}
