using System;
using System.Globalization;

using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    #region Size3DCollectionDesignTimeProperty class

    /// <summary>
    /// Represents a collection design-time property whose values are represented by <see cref="Size3D"/>.
    /// </summary>
    internal sealed class Size3DCollectionDesignTimeProperty : CollectionDesignTimeProperty<Size3D>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">The <see cref="DesignTimeContentObject"/> to which this property belongs.</param>
        /// <param name="description">The <see cref="ContentObjectPropertyDescriptor{T}"/> that describes this property.</param>
        internal Size3DCollectionDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<Size3D>, CollectionPropertyValue<Size3D>> description) : base(owner, description)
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
        protected override bool GetPersistentCollectionValue(Size3D value, out string result)
        {
            // Persists as "x;y;z" in invariant culture, for example 1, 2.5 and 3 give "1;2.5;3",
            // so the output reads back under any local culture.
            result = value.X.ToString(CultureInfo.InvariantCulture) + ';' + value.Y.ToString(CultureInfo.InvariantCulture) + ';' + value.Z.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>
        /// Reads the persistent string representation of a collection value.
        /// </summary>
        /// <param name="value">The persistent string representation of the collection value to read.</param>
        /// <param name="result">If the method returns <c>true</c>, this output parameter will contain the read
        /// collection value.</param>
        /// <returns><c>true</c>, if the method was able to read the collection value.</returns>
        protected override bool ReadPersistentCollectionValue(string value, out Size3D result)
        {
            // Null or empty text fails with a default Size3D and does not throw.
            if (string.IsNullOrEmpty(value))
            {
                result = new Size3D();
                return false;
            }

            // Exactly three tokens are required; a Size2D string such as "1;2" is rejected here.
            var tokens = value.Split(';');
            if (tokens.Length != 3)
            {
                result = new Size3D();
                return false;
            }

            double x = 0.0;
            double y = 0.0;
            double z = 0.0;

            // The parse stops at the first token that fails, and the outputs are then replaced by
            // a default Size3D.
            if (!double.TryParse(tokens[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x) ||
                !double.TryParse(tokens[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y) ||
                !double.TryParse(tokens[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out z))
            {
                result = new Size3D();
                return false;
            }

            // Only reached when all three parts parse.
            result = new Size3D(x, y, z);
            return true;
        }
    }
    #endregion
}
