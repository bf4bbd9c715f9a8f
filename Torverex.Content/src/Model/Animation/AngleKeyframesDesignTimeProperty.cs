/*
 * Converts angle keyframe values between double and invariant-culture text for the shared keyframe
 * persistence in GenericAnimationStepsDesignTimeProperty.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Torverex.Content.Model.Animation
{
    internal sealed class AngleKeyframesDesignTimeProperty : GenericAnimationStepsDesignTimeProperty<double>
    {
        public AngleKeyframesDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, double>>, CollectionPropertyValue<KeyValuePair<long, double>>> description)
            : base(owner, description)
        {
        }

        #region Methods

        protected override bool GetPersistentAnimationValue(double value, out string result)
        {
            // The invariant culture keeps '.' as the decimal separator on every locale, matching
            // the parser below.
            result = value.ToString(CultureInfo.InvariantCulture);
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

            // Accepts surrounding whitespace, a sign, a decimal point, ',' group separators and an
            // exponent, e.g. " -1,234.5e0 " gives -1234.5. Text that fails here makes the whole
            // load return false.
            return double.TryParse(
                value,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign |
                NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                CultureInfo.InvariantCulture,
                out result);
        }

        #endregion
    }
}
