/*
 * Converts double keyframe values to and from invariant-culture text for the shared keyframe
 * persistence. It writes with the round-trip format. When reading, it maps an overflow on the
 * exact default text of double.MaxValue or double.MinValue back to those values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Torverex.Content.Model.Animation
{
    internal sealed class DoubleKeyframesDesignTimeProperty : GenericAnimationStepsDesignTimeProperty<double>
    {
        public DoubleKeyframesDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, double>>, CollectionPropertyValue<KeyValuePair<long, double>>> description)
            : base(owner, description)
        {
        }

        #region Methods

        protected override bool GetPersistentAnimationValue(double value, out string result)
        {
            // "R" writes enough digits for the parsed value to equal the saved one, e.g. 0.1 is
            // written as "0.1".
            result = value.ToString("R", CultureInfo.InvariantCulture);
            return true;
        }

        protected override bool ReadPersistentAnimationValue(string value, out double result)
        {
            // Empty or null text loads as 0 and counts as success.
            if (string.IsNullOrEmpty(value))
            {
                result = 0;
                return true;
            }

            // Parse is used instead of TryParse so that an OverflowException can be caught and
            // inspected below.
            try
            {
                result = double.Parse(
                    value,
                    NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign |
                    NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                    CultureInfo.InvariantCulture);
                return true;
            }
            catch (OverflowException)
            {
                // The default formatting of double.MaxValue can be rounded above the largest
                // double, so parsing that text overflows. Matching the exact text maps it back to
                // double.MaxValue.
                if (String.Equals(value, double.MaxValue.ToString(CultureInfo.InvariantCulture),
                                  StringComparison.InvariantCulture))
                {
                    result = double.MaxValue;
                    return true;
                }

                // The same mapping applies for double.MinValue.
                if (String.Equals(value, double.MinValue.ToString(CultureInfo.InvariantCulture),
                                  StringComparison.InvariantCulture))
                {
                    result = double.MinValue;
                    return true;
                }
            }

            // Any other overflowing text ends up here and returns 0 with false, which fails the
            // load.
            result = 0;
            return false;
        }

        #endregion
    }
}
