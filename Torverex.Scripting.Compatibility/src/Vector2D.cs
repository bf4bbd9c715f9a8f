using System;
using System.Globalization;

namespace Torverex.Scripting.Compatibility
{
    #region Vector2D struct

    /// <summary>
    /// Two-dimensional vector with double precision coordinates.
    /// </summary>
    [Serializable]
    public struct Vector2D : IEquatable<Vector2D>
    {
        #region Vector2D Fields

        /// <summary>
        /// The zero vector.
        /// </summary>
        public static readonly Vector2D Empty = new Vector2D(0, 0);

        #endregion

        #region Vector2D Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="x">The X coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        #endregion

        #region Vector2D Properties

        /// <summary>
        /// Gets or sets the X coordinate.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the Y coordinate.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Gets the length (magnitude) of the vector.
        /// </summary>
        public double Length
        {
            get { return Math.Sqrt(X * X + Y * Y); }
        }

        /// <summary>
        /// Gets the squared length of the vector.
        /// </summary>
        public double LengthSquared
        {
            get { return X * X + Y * Y; }
        }

        #endregion

        #region Vector2D Methods

        /// <summary>
        /// Scales this vector to the length 1; the zero vector stays unchanged.
        /// </summary>
        public void Normalize()
        {
            double length = Length;
            if (length > 0)
            {
                X /= length;
                Y /= length;
            }
        }

        /// <summary>
        /// Returns this vector rotated counter-clockwise by the given angle in radians.
        /// </summary>
        public Vector2D Rotated(double angle)
        {
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            return new Vector2D(X * cos - Y * sin, X * sin + Y * cos);
        }

        /// <summary>
        /// Returns the z component of the cross product of two vectors (the signed area of the
        /// parallelogram they span).
        /// </summary>
        public static double CrossProduct(Vector2D vector1, Vector2D vector2)
        {
            return vector1.X * vector2.Y - vector1.Y * vector2.X;
        }

        /// <summary>
        /// Returns the dot product of two vectors.
        /// </summary>
        public static double DotProduct(Vector2D vector1, Vector2D vector2)
        {
            return vector1.X * vector2.X + vector1.Y * vector2.Y;
        }

        /// <inheritdoc/>
        public bool Equals(Vector2D other)
        {
            return X.Equals(other.X) && Y.Equals(other.Y);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Vector2D && Equals((Vector2D)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the text "X;Y" formatted with the given provider.
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            return X.ToString(provider) + ";" + Y.ToString(provider);
        }

        #endregion

        #region Vector2D Operators

        public static Vector2D operator +(Vector2D vector1, Vector2D vector2)
        {
            return new Vector2D(vector1.X + vector2.X, vector1.Y + vector2.Y);
        }

        public static Vector2D operator -(Vector2D vector1, Vector2D vector2)
        {
            return new Vector2D(vector1.X - vector2.X, vector1.Y - vector2.Y);
        }

        public static Vector2D operator -(Vector2D vector)
        {
            return new Vector2D(-vector.X, -vector.Y);
        }

        public static Vector2D operator *(Vector2D vector, double scalar)
        {
            return new Vector2D(vector.X * scalar, vector.Y * scalar);
        }

        public static Vector2D operator *(double scalar, Vector2D vector)
        {
            return new Vector2D(vector.X * scalar, vector.Y * scalar);
        }

        /// <summary>
        /// Returns the dot product of two vectors.
        /// </summary>
        public static double operator *(Vector2D vector1, Vector2D vector2)
        {
            return DotProduct(vector1, vector2);
        }

        public static Vector2D operator /(Vector2D vector, double scalar)
        {
            return new Vector2D(vector.X / scalar, vector.Y / scalar);
        }

        public static bool operator ==(Vector2D vector1, Vector2D vector2)
        {
            return vector1.Equals(vector2);
        }

        public static bool operator !=(Vector2D vector1, Vector2D vector2)
        {
            return !vector1.Equals(vector2);
        }

        #endregion
    }

    #endregion
}
