using System;
using System.Globalization;

namespace Torverex.Scripting.Compatibility
{
    #region Size3D struct

    /// <summary>
    /// Three-dimensional size (extent along X, Y and Z) with double precision.
    /// </summary>
    [Serializable]
    public struct Size3D : IEquatable<Size3D>
    {
        #region Size3D Fields

        /// <summary>
        /// The size 0 by 0 by 0.
        /// </summary>
        public static readonly Size3D Empty = new Size3D(0, 0, 0);

        #endregion

        #region Size3D Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="x">The extent along X.</param>
        /// <param name="y">The extent along Y.</param>
        /// <param name="z">The extent along Z.</param>
        public Size3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        #endregion

        #region Size3D Properties

        /// <summary>
        /// Gets or sets the extent along X.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the extent along Y.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets the extent along Z.
        /// </summary>
        public double Z { get; set; }

        #endregion

        #region Size3D Methods

        /// <inheritdoc/>
        public bool Equals(Size3D other)
        {
            return X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Size3D && Equals((Size3D)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the text "X;Y;Z" formatted with the given provider.
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            return X.ToString(provider) + ";" + Y.ToString(provider) + ";" + Z.ToString(provider);
        }

        #endregion

        #region Size3D Operators

        public static bool operator ==(Size3D size1, Size3D size2)
        {
            return size1.Equals(size2);
        }

        public static bool operator !=(Size3D size1, Size3D size2)
        {
            return !size1.Equals(size2);
        }

        #endregion
    }

    #endregion
}
