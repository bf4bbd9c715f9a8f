using System;
using System.Globalization;

namespace Torverex.Scripting.Compatibility
{
    #region Size2D struct

    /// <summary>
    /// Two-dimensional size (width and height) with double precision.
    /// </summary>
    [Serializable]
    public struct Size2D : IEquatable<Size2D>
    {
        #region Size2D Fields

        /// <summary>
        /// The size 0 by 0.
        /// </summary>
        public static readonly Size2D Empty = new Size2D(0, 0);

        #endregion

        #region Size2D Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public Size2D(double width, double height)
        {
            Width = width;
            Height = height;
        }

        #endregion

        #region Size2D Properties

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        public double Height { get; set; }

        #endregion

        #region Size2D Methods

        /// <inheritdoc/>
        public bool Equals(Size2D other)
        {
            return Width.Equals(other.Width) && Height.Equals(other.Height);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Size2D && Equals((Size2D)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return Width.GetHashCode() ^ (Height.GetHashCode() * 397);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the text "Width;Height" formatted with the given provider.
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            return Width.ToString(provider) + ";" + Height.ToString(provider);
        }

        #endregion

        #region Size2D Operators

        public static bool operator ==(Size2D size1, Size2D size2)
        {
            return size1.Equals(size2);
        }

        public static bool operator !=(Size2D size1, Size2D size2)
        {
            return !size1.Equals(size2);
        }

        #endregion
    }

    #endregion
}
