using System;
using System.Globalization;

using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    #region Size2DCollectionDesignTimeProperty class

    /// <summary>
    /// Represents a collection design-time property whose values are represented by <see cref="Size2D"/>.
    /// </summary>
    internal sealed class Size2DCollectionDesignTimeProperty : CollectionDesignTimeProperty<Size2D>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">The <see cref="DesignTimeContentObject"/> to which this property belongs.</param>
        /// <param name="description">The <see cref="ContentObjectPropertyDescriptor{T}"/> that describes this property.</param>
        internal Size2DCollectionDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<Size2D>, CollectionPropertyValue<Size2D>> description) : base(owner, description)
        {
        }

        /// <summary>
        /// Gets the persistent string representation of a collection value.
        /// </summary>
        /// <param name="value">The collection value to obtain the persistent string representation of.</param>
        /// <param name="result">If the method returns <c>true</c>, this output parameter will contain the
        /// persistent string representation of the supplied property value.</param>
        /// <returns><c>true</c>, if the method was able to obtain the persistent string representation of the given
        /// property value.</returns>
        protected override bool GetPersistentCollectionValue(Size2D value, out string result)
        {
            // Persists as "width;height" in invariant culture, for example width 1.5 and height 2
            // give "1.5;2", so a decimal comma in the local culture never clashes with the
            // separator.
            result = value.Width.ToString(CultureInfo.InvariantCulture) + ';' + value.Height.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>
        /// Reads the persistent string representation of a collection value.
        /// </summary>
        /// <param name="value">The persistent string representation of the collection value to read.</param>
        /// <param name="result">If the method returns <c>true</c>, this output parameter will contain the read
        /// collection value.</param>
        /// <returns><c>true</c>, if the method was able to read the collection value.</returns>
        protected override bool ReadPersistentCollectionValue(string value, out Size2D result)
        {
            // Null or empty text fails with a default Size2D instead of throwing.
            if (string.IsNullOrEmpty(value))
            {
                result = new Size2D();
                return false;
            }

            // Exactly two tokens are required, so "1;2;3" or a missing separator is rejected.
            var tokens = value.Split(';');
            if (tokens.Length != 2)
            {
                result = new Size2D();
                return false;
            }

            double width = 0.0;
            double height = 0.0;

            // AllowThousands accepts invariant group commas such as "1,000.5"; this cannot clash
            // with the separator, which is a semicolon.
            if (!double.TryParse(tokens[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out width) ||
                !double.TryParse(tokens[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out height))
            {
                result = new Size2D();
                return false;
            }

            // Only reached when both parts parse; any failure above returns false with a default
            // Size2D.
            result = new Size2D(width, height);
            return true;
        }
    }
    #endregion
}
