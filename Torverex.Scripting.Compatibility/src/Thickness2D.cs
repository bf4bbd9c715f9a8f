using System;
using System.Globalization;

namespace Torverex.Scripting.Compatibility
{
    #region Thickness2D struct

    /// <summary>
    /// Thickness of the four edges of a rectangle (left, top, right, bottom), e.g. a margin or
    /// padding.
    /// </summary>
    [Serializable]
    public struct Thickness2D : IEquatable<Thickness2D>
    {
        #region Thickness2D Fields

        /// <summary>
        /// The thickness 0 on all edges.
        /// </summary>
        public static readonly Thickness2D Empty = new Thickness2D(0, 0, 0, 0);

        #endregion

        #region Thickness2D Construction
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="left">The left edge.</param>
        /// <param name="top">The top edge.</param>
        /// <param name="right">The right edge.</param>
        /// <param name="bottom">The bottom edge.</param>
        public Thickness2D(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        #endregion

        #region Thickness2D Properties

        /// <summary>
        /// Gets or sets the left edge.
        /// </summary>
        public double Left { get; set; }

        /// <summary>
        /// Gets or sets the top edge.
        /// </summary>
        public double Top { get; set; }

        /// <summary>
        /// Gets or sets the right edge.
        /// </summary>
        public double Right { get; set; }

        /// <summary>
        /// Gets or sets the bottom edge.
        /// </summary>
        public double Bottom { get; set; }

        #endregion

        #region Thickness2D Methods

        /// <inheritdoc/>
        public bool Equals(Thickness2D other)
        {
            return Left.Equals(other.Left) && Top.Equals(other.Top) && Right.Equals(other.Right) && Bottom.Equals(other.Bottom);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Thickness2D && Equals((Thickness2D)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return Left.GetHashCode() ^ (Top.GetHashCode() * 397) ^ (Right.GetHashCode() * 7919) ^ (Bottom.GetHashCode() * 104729);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the text "Left;Top;Right;Bottom" formatted with the given provider.
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            return Left.ToString(provider) + ";" + Top.ToString(provider) + ";" + Right.ToString(provider) + ";" + Bottom.ToString(provider);
        }

        #endregion

        #region Thickness2D Operators

        public static bool operator ==(Thickness2D thickness1, Thickness2D thickness2)
        {
            return thickness1.Equals(thickness2);
        }

        public static bool operator !=(Thickness2D thickness1, Thickness2D thickness2)
        {
            return !thickness1.Equals(thickness2);
        }

        #endregion
    }

    #endregion
}
